/*
 * Lets the user pick a JPG or PNG and set a width and height, which start at the image's own pixel
 * size. Create checks the path and sizes, hands them to the delegate given at construction, and
 * closes the window.
 */
using NPOI.SS.Formula.Eval;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.SharpZipLib.Zip;

namespace WpfApp1
{
    /// <summary>
    /// Interaction logic for RichAddImg.xaml
    /// </summary>
    public partial class RichAddImg : Window
    {
        private readonly string FolderName = "RichAddImg";
        private int widthNum = 1;
        private int heighNum = 1;
        /// <summary>
        /// Receives the image path, width and height once Create passes its checks; if it is null,
        /// Create still closes the window.
        /// </summary>
        AddRichImgDel addRichImg;
        public RichAddImg(AddRichImgDel _addRichImg)
        {
            InitializeComponent();
            addRichImg = _addRichImg;   
        }

        /// <summary>
        /// 图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenFileClicked(Object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Title = "选择文件";
            fileDialog.Filter = "图片|*.jpg;*.png";
            // Starts the dialog at the path already in the box, so reopening it returns to the
            // last choice.
            fileDialog.FileName = bgTb.Text;
            fileDialog.FilterIndex = 1;
            fileDialog.Multiselect = false;
            fileDialog.RestoreDirectory = true;
            fileDialog.DefaultExt = "png";
            // On Cancel the path and size boxes keep their current values.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            string fullName = fileDialog.FileName;
            bgTb.Text = fullName;
            // The Bitmap is opened only to read its pixel size, then disposed so GDI+ releases its
            // hold on the file.
            Bitmap map = new Bitmap(fullName);
            TBWidth.Text = map.Width.ToString();
            TBHeigh.Text = map.Height.ToString();
            map.Dispose();
        }

        private void CreateClick(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(bgTb.Text))
            {
                MessageBox.Show("图片不存在!", "错误");
                return;
            }
            // Text that isn't an int, or is 0, such as "abc" or "0", shows an error and keeps the
            // window open.
            if (!int.TryParse(TBWidth.Text, out var _w) || _w == 0)
            {
                System.Windows.MessageBox.Show("宽度不正确!", "错误");
                return;
            }
            if (!int.TryParse(TBHeigh.Text, out var _h) || _h == 0)
            {
                System.Windows.MessageBox.Show("高度不正确!", "错误");
                return;
            }
            if(addRichImg != null)
            {
                addRichImg(bgTb.Text, _w, _h);
            }
            // Reached only after every check passes.
            Close();
        }

    }
}
