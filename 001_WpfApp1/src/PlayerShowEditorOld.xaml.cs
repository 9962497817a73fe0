/*
 * Lets the user drop an image onto the window, position it by mouse drag or arrow keys, and store
 * the resulting X/Y offset as JSON in equip_offest.txt beside the image. grid_drop loads the
 * picture, then InitPngPos looks up a saved offset under the file name without extension and
 * applies it to tlt and image_pos. The mouse handlers and p_keydown keep tlt and image_pos in
 * step. Space or the save button calls create_file, which passes image_pos to saveOffset.
 * saveOffset rewrites the whole offsets file, carrying over entries for other images in that
 * folder that it read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Net.Mime.MediaTypeNames;
using System.IO.Packaging;
using Window = System.Windows.Window;
using Clipboard = System.Windows.Forms.Clipboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Keys = System.Windows.Forms.Keys;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace WpfApp1
{
    /// <summary>
    /// PlayerShowEditorOld.xaml 的交互逻辑
    /// </summary>
    public partial class PlayerShowEditorOld : Window
    {
        /// <summary>
        /// Path of the current image; set only after a drop loads successfully and cleared by
        /// Backspace/Delete, and p_keydown ignores every key while it is null or empty.
        /// </summary>
        private string file_path;

        /// <summary>
        /// Set by MouseDown and cleared by both MouseUp and MouseLeave; MouseMove drags only while
        /// it is true.
        /// </summary>
        private bool isMouseLeftButtonDown = false;   

        //记录上次鼠标移动时的情况   
        private Point previousMousePoint = new Point(0, 0);

        /// <summary>
        /// Copy of tlt's X and Y that create_file saves; keyboard steps are applied here first and
        /// then copied to tlt as whole numbers.
        /// </summary>
        private Point image_pos;

        /// <summary>
        /// IsFileOpen combines these flags (2 | 0x40 = 0x42) for _lopen and compares its result
        /// with HFILE_ERROR.
        /// </summary>
        public const int OF_READWRITE = 2;
        public const int OF_SHARE_DENY_NONE = 0x40;
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);

        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);

        /// <summary>
        /// Releases the handle that IsFileOpen gets from _lopen.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        public PlayerShowEditorOld()
        {
           
          
            InitializeComponent();
            this.Title = this.Title + Util.GetWebsiteStr();
        }

        /// <summary>
        /// Changes the passed bitmap itself (black pixels become transparent, resolution becomes 72
        /// dpi) before copying it into a frozen WPF image.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            //去除黑色背景
            bitmap.MakeTransparent(System.Drawing.Color.Black);
            //设置分辨率，就是change dpi
            bitmap.SetResolution(72f, 72f);
            System.Windows.Media.Imaging.BitmapImage _BitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // PNG keeps the alpha channel that MakeTransparent produced.
                bitmap.Save(ms, ImageFormat.Png);
                _BitmapImage.BeginInit();
                _BitmapImage.StreamSource = ms;
                // OnLoad makes EndInit read the whole stream, which is needed because ms is
                // disposed when the using block ends.
                _BitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                _BitmapImage.EndInit();
                _BitmapImage.Freeze();
            }
            return _BitmapImage;
        }

       

        private void grid_drop(object sender, System.Windows.DragEventArgs e)
        {
            // A file drop gives an array of paths; only the first is used.
            System.Array files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as System.Array;
            if (files == null || files.Length == 0)
            {
                return;
            }
            string dropped_path = files.GetValue(0).ToString();
            Console.WriteLine("fileName ==== " + dropped_path);
            System.Windows.Media.Imaging.BitmapImage source;
            try
            {
                // The Bitmap constructor throws for files that are not images; the catch then
                // returns early, leaving file_path and the shown image unchanged.
                using (Bitmap box_img = new System.Drawing.Bitmap(dropped_path, false))
                {
                    source = BitmapToBitmapImage(box_img);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("请放入图片！");
                return;
            }
            file_path = dropped_path;
            image_open.Source = source;
            textblock.Text = "文件位置： "+file_path;
            // If no saved entry exists for this image, tlt and image_pos keep whatever values they
            // already had.
            InitPngPos(file_path);
        }

        //读取已保存的偏移坐标
        private void InitPngPos(string filePath)
        {
            string dirPath = System.IO.Path.GetDirectoryName(filePath);
            string pngName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            // One offsets file per folder, keyed by name without extension, so "a.png" and "a.jpg"
            // in the same folder share an entry.
            string offsetPath = System.IO.Path.Combine(dirPath, "equip_offest.txt");
            if (File.Exists(offsetPath))
            {
                StreamReader reader = File.OpenText(offsetPath);
                Dictionary<string, Dictionary<string, int>> offsets;
                string json = reader.ReadToEnd();
                reader.Close();
                try
                {
                    offsets = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(json);
                }
                catch (Exception)
                {
                    // Malformed JSON, or JSON that is not an object of objects of integers, is
                    // treated as having no saved offsets.
                    offsets = new Dictionary<string, Dictionary<string, int>>();
                }
                // Deserializing an empty file yields null, which is replaced by an empty map here.
                if (offsets == null)
                {
                    offsets = new Dictionary<string, Dictionary<string, int>>();
                }

                Dictionary<string, int> pos;
                int x, y;
                // All three lookups must succeed; an entry lacking "x" or "y" is ignored.
                // saveOffset never writes a (0,0) entry, so a missing entry stands for a zero
                // offset.
                if (offsets.TryGetValue(pngName, out pos) && pos.TryGetValue("x", out x) && pos.TryGetValue("y", out y))
                {
                    tlt.X = x;
                    tlt.Y = y;
                    image_pos.X = tlt.X;
                    image_pos.Y = tlt.Y;
                    offset_pos.Content = "偏移坐标：X = " + ((int)image_pos.X).ToString() + " ； Y = " + ((int)image_pos.Y).ToString();
                }
            }
        }

        private void img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = true;
            //记录鼠标按下的位置   
            previousMousePoint = e.GetPosition(image_open);
        }

        private void img_MouseLeave(object sender, MouseEventArgs e)
        {
            //当鼠标离开掉时也视为鼠标抬起事件   
            isMouseLeftButtonDown = false;
        }

        private void img_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseLeftButtonDown)
            {
                Point endMousePoint = e.GetPosition(image_open);

                // Both points are relative to image_open. Example: pressed at (50,40), moved to
                // (53.7,38) gives X += 3 and Y += -2, since the int cast drops the fraction toward
                // zero.
                tlt.X += (int)(endMousePoint.X - previousMousePoint.X);

                tlt.Y += (int)(endMousePoint.Y - previousMousePoint.Y);

                image_pos.X = tlt.X;
                image_pos.Y = tlt.Y;
                offset_pos.Content = "坐标：X = " + ((int)image_pos.X).ToString() + " ； Y = " + ((int)image_pos.Y).ToString() ;
            }
        }

        private void img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = false;
        }

        private void ChangePlayerNew(object sender, RoutedEventArgs e)
        {
            // This window stays hidden, not closed, while PlayerShowEditor is shown.
            this.Hide();
            var playershow = new WpfApp1.PlayerShowEditor();
            playershow.Show();
        }

        //键盘控制移动
        private void p_keydown(object sender, KeyEventArgs e)
        {
            if (this.file_path!=null && this.file_path.Length > 0)
            {
                // The Ctrl checks come before the plain arrow checks, so Ctrl+Left steps 10
                // instead of 1. Example: X = 5 becomes -5.
                if(e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Left)
                {
                    image_pos.X = (image_pos.X - 10);
                    tlt.X = (int)image_pos.X;
                }

                else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Right)
                {
                    image_pos.X = (image_pos.X + 10);
                    tlt.X = (int)image_pos.X;
                }

                else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Down)
                {
                    image_pos.Y = (image_pos.Y + 10);
                    tlt.Y = (int)image_pos.Y;
                }

                else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Up)
                {
                    image_pos.Y = (image_pos.Y - 10);
                    tlt.Y = (int)image_pos.Y;
                }

                else if (e.Key == Key.Left)
                {
                    image_pos.X = (image_pos.X - 1);
                    tlt.X = (int)image_pos.X;
                }

                else if (e.Key == Key.Right)
                {
                    image_pos.X = (image_pos.X + 1);
                    tlt.X = (int)image_pos.X;
                }

                else if (e.Key == Key.Down)
                {
                    image_pos.Y = (image_pos.Y + 1);
                    tlt.Y = (int)image_pos.Y;
                }

                else if (e.Key == Key.Up)
                {
                    image_pos.Y = (image_pos.Y - 1);
                    tlt.Y = (int)image_pos.Y;
                }
                // Runs after any key while an image is loaded, not only after arrow keys.
                offset_pos.Content = "坐标：X = " + ((int)image_pos.X).ToString() + " ； Y = " + ((int)image_pos.Y).ToString();

                if(e.Key == Key.Space)
                {                    
                    // Saves the offset shown in the label just above.
                    create_file();
                }

                if(e.Key == Key.Back || e.Key == Key.Delete)
                {
                    // Only the image and path are cleared; tlt and image_pos keep their values.
                    image_open.Source = null;
                    file_path = null;
                    file_name.Content = "文件： ";
                }
            }
        }

        //选择颜色
        private void choise_color(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(colorDialog.Color);
                // Copies the dialog colour's ARGB channels into a WPF brush used by both the
                // canvas and the button.
                System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(b.Color.A, b.Color.R, b.Color.G, b.Color.B));
                image_canvas.Background = brush;
                color_btn.Background = brush;
            }
        }

        //返回上一页
        private void back_event(object sender, RoutedEventArgs e)
        {
            WpfApp1.MainWindow m = new MainWindow();

            // Centers the new window over this one. Example: Left 100, Width 800 and m.Width 400
            // give m.Left = 100 + (800 - 400) / 2 = 300.
            m.Left = this.Left + (this.Width - m.Width) / 2;
            m.Top = this.Top + (this.Height - m.Height) / 2;

            m.Show();
            this.Hide();
        }

        //关闭事件
        void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Brings back the window stored in Util.mainScene, when one is set, as this one
            // closes.
            if(Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        //保存偏移坐标
        private void create_file()
        {
            string fileName = System.IO.Path.GetFileName(file_path);
            // GetFileNameWithoutExtension returns null for a null path, so the check below catches
            // a save with no image loaded.
            string filePath = System.IO.Path.GetFileNameWithoutExtension(file_path);

            if(filePath == null || filePath.Length <= 0)
            {
                System.Windows.MessageBox.Show("请放入图片！");
                return;
            }

            try
            {
                // The parent folder is the same directory InitPngPos reads from, so the saved
                // offset is found when this image is dropped again.
                DirectoryInfo parent = Directory.GetParent(file_path);
                Console.WriteLine("fileName ===== " + parent.FullName);

                // saveOffset catches and reports its own errors, so this catch only sees failures
                // from the lines before it.
                saveOffset(parent.FullName, filePath, (int)image_pos.X, (int)image_pos.Y);

                System.Windows.MessageBox.Show("生成成功!");
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        //另存文件
        private void btn_save(object sender, RoutedEventArgs e)
        {
            create_file();    
        }

        /// <summary>
        /// Returns the chosen folder, or path_dir unchanged when the dialog is cancelled.
        /// </summary>
        public string GetButton_Click(string path_dir)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            dialog.Description = "请选择文件夹";
            string str = path_dir;
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = str;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                str = dialog.SelectedPath.ToString();
            }
            return str;
        }

        private void open_file(object sender, RoutedEventArgs e)
        {            
            // The canvas becomes visible once a non-empty folder path is present.
            textbox1.Text = GetButton_Click(textbox1.Text.ToString()); 
            if (textbox1.Text.Length > 0)
            {
                image_canvas.Visibility = System.Windows.Visibility.Visible;                
            }
        }

        private Dictionary<string, object> JsonToDictionary(string path)
        {
            //读取Json文件
            string jsonData = File.ReadAllText(path);
            Console.WriteLine("jsonData ==== " + jsonData);
            // saveOffset may create an empty file, so empty content is read as an empty map.
            if(jsonData == null || jsonData.Length == 0)
            {
                return new Dictionary<string, object>();
            }
            //序列化成字典
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            try
            {
                var list = javaScriptSerializer.Deserialize<Dictionary<string, object>>(jsonData);
                return list;
            }
            catch (Exception e)
            {
                // The rethrown exception reaches saveOffset's catch, which stops the save before
                // the file is rewritten.
                throw new Exception("读取错误: " + e.Message);
            }
        }

        /// <summary>
        /// Returns 0 when the file does not exist, 2 when _lopen fails (for example, when the file
        /// is locked), and 1 after opening and closing it successfully.
        /// </summary>
        public static int IsFileOpen(string path)
        {
            string fName = path;
            if (!File.Exists(fName))
            {
                return 0;
            }   
            IntPtr ptr = _lopen(fName, OF_SHARE_DENY_NONE | OF_READWRITE);
            if (ptr == HFILE_ERROR)
            {
                return 2;
            }              
            CloseHandle(ptr);
            return 1;
        }

        public void saveOffset(string input_path, string filename, int offsetx, int offsety)
        {
            try {

                Console.WriteLine("input_path ==== " + input_path);
                string filePath = System.IO.Path.Combine(input_path, "equip_offest.txt");

                Dictionary<string, object> dic = new Dictionary<string, object>();

                if (File.Exists(filePath))
                {
                    // Resets attributes such as read-only so the later rewrite can open the file
                    // for writing.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    dic = JsonToDictionary(filePath);
                } else if (!File.Exists(filePath))
                {
                    File.Create(filePath).Close();
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }

                Dictionary<string, int> pos = new Dictionary<string, int>();

                // The old entry for this image is always dropped, and it is re-added only when the
                // offset is non-zero.
                if (dic.ContainsKey(filename))
                    dic.Remove(filename);
                Console.WriteLine("offsetx === " + offsetx.ToString() + " offsety ==== "+ offsety.ToString());
                // Example: saving (3,-2) for "hero" stores {"hero":{"x":3,"y":-2}}, and saving
                // (0,0) leaves no "hero" key at all.
                if (offsetx != 0 || offsety != 0)
                {
                    pos.Add("x", offsetx);
                    pos.Add("y", offsety);
                    dic.Add(filename, pos);
                }
                    

                // A busy file only triggers a warning; the write below is still attempted and may
                // throw into the catch.
                if (IsFileOpen(filePath) == 2)
                {
                    System.Windows.MessageBox.Show("equip_offest.txt文件被占用！");
                }
                File.SetAttributes(filePath, FileAttributes.Normal);

                // FileMode.Create truncates the file, so the whole map is rewritten in indented
                // form, including the entries read for other images.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    StreamWriter sw = new StreamWriter(fs);

                    string json = JsonConvert.SerializeObject(dic, Newtonsoft.Json.Formatting.Indented);

                    sw.WriteLine(json);
                    // Closing the writer also closes fs.
                    sw.Close();
                    fs.Dispose();
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("保存错误: " + e.Message);
            }
        }

        private void txt_change(object sender, TextChangedEventArgs e)
        {
            // Same visibility rule as open_file, so typing a path also reveals the canvas.
            if( textbox1.Text.Length > 0)
            {
                image_canvas.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void ChangeSexClick(object sender, RoutedEventArgs e)
        {
            // Any content other than "男" falls to the else branch, which sets "男" and shows
            // manModel.
            if(btn_sex.Content.ToString() == "男")
            {
                btn_sex.Content = "女";
                womanModel.Visibility = Visibility.Visible;
                manModel.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_sex.Content = "男";
                womanModel.Visibility = Visibility.Hidden;
                manModel.Visibility = Visibility.Visible;
            }
            
        }
    }
}
