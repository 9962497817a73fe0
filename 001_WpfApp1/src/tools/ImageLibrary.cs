/*
 * Abstract contract for an indexed image source: image count, per-index info and texture, and a
 * loaded flag.
 */
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
namespace WpfApp1.tools
{
    abstract class ImageLibrary
    {
        public abstract int getImageCount();
        public abstract ImageInfo getImageInfo(int index);
        public abstract Texture getTex(int index);
        public abstract bool isLoaded();
    }
}
