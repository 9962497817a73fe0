/*
 * Holds three small data classes. FacadeInfo carries an id and a text brush and raises
 * PropertyChanged whenever either property is set, so bound WPF views can refresh. ModelInfo and
 * FindPngInfo are public-field records that are filled once by their constructors.
 */
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Forms;
using DataTable = System.Data.DataTable;

namespace WpfApp1
{
    class FacadeInfo : System.ComponentModel.INotifyPropertyChanged
    {
        string _id;
        System.Windows.Media.SolidColorBrush _textColor;

        /// <summary>
        /// The constructor writes the backing fields directly, so the starting values raise no
        /// PropertyChanged event.
        /// </summary>
        public FacadeInfo(string id, System.Windows.Media.SolidColorBrush textColor)
        {
            this._id = id;
            this._textColor = textColor;
        }



        public string file_id
        {
            get { return _id; }
            set
            {
                _id = value;
                // The string must match the property name "file_id" exactly, or bound targets will
                // not refresh.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("file_id"));
            }
        }
        public System.Windows.Media.SolidColorBrush textColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("textColor"));
            }
        }

        /// <summary>
        /// This is null until something subscribes, which is why both setters invoke it with ?.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    class ModelInfo
    {
        public string name;
        public double anx, any, scale;
        /// <summary>
        /// The arguments are stored as given, with no range check on scale.
        /// </summary>
        public ModelInfo(string _name, double _anx, double _any, double _scale)
        {
            name = _name;
            anx = _anx;
            any = _any;
            scale = _scale;
        }
    }

    class FindPngInfo
    {
        public System.Windows.Rect frame;
        public System.Windows.Point offset;
        public System.Windows.Point sourceSize;
        public bool rotated;
        public string pngPath;
        /// <summary>
        /// The values are stored as passed, and pngPath is not checked for null.
        /// </summary>
        public FindPngInfo(System.Windows.Rect _frame, System.Windows.Point _offset, System.Windows.Point _sourceSize, bool _rotated, string _pngPath)
        {
            frame = _frame;
            offset = _offset;
            sourceSize = _sourceSize;
            rotated = _rotated;
            pngPath = _pngPath;
        }
    }
}
