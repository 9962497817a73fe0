using System.Windows;

namespace WpfApp1
{
    /// <summary>
    /// Plain holder for one frame's values; the constructor stores them as given without checks.
    /// </summary>
    class FindPngInfo
    {
        public Rect frame;
        public Point offset;
        public Point sourceSize;
        public bool rotated;
        public string pngPath;

        public FindPngInfo(Rect _frame, Point _offset, Point _sourceSize, bool _rotated, string _pngPath)
        {
            frame = _frame;
            offset = _offset;
            sourceSize = _sourceSize;
            rotated = _rotated;
            pngPath = _pngPath;
        }
    }
}
