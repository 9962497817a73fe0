/*
 * Lets the user drop an image, move it by mouse drag or arrow keys, and save its offset from a
 * fixed origin into a JSON file named equip_offest.txt in the image's own folder, keyed by the
 * file name without extension. After a drop, InitPngPos reads that file back and applies any
 * stored offset. The image's position lives only in image_open.Margin: SetPos and GetPos convert
 * between margin and offset by adding or subtracting the origin (initWidth, initHeigh). Saving,
 * through the Space key or the save button, reads the whole file, replaces one entry and rewrites
 * it. Other handlers switch to MainWindow or PlayerShowEditorOld, pick a background colour or a
 * folder, and toggle a model preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfApp1
{
    /// <summary>
    /// PlayerShowEditor.xaml 的交互逻辑
    /// </summary>
    public partial class PlayerShowEditor : System.Windows.Window
    {
        /// <summary>
        /// Key under which the offset is saved. InitPngPos sets it from the dropped file's name
        /// without extension.
        /// </summary>
        private string saveName;
        /// <summary>
        /// Path of the shown image. p_keydown does nothing while this is null or empty, so keys
        /// only work after a successful drop.
        /// </summary>
        private string file_path;
        /// <summary>
        /// Value _lopen returns on failure. IsFileOpen compares against it.
        /// </summary>
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);
        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);
        /// <summary>
        /// OF_READWRITE and OF_SHARE_DENY_NONE are OR-ed together in IsFileOpen: open for read and
        /// write without denying access to other openers.
        /// </summary>
        public const int OF_READWRITE = 2;
        public const int OF_SHARE_DENY_NONE = 0x40;
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Set by img_MouseDown and cleared by img_MouseUp or img_MouseLeave. img_MouseMove only
        /// drags while it is true.
        /// </summary>
        private bool isMouseLeftButtonDown = false;
        /// <summary>
        /// Origin of the offset system: margin = offset + origin. For example, offset (15, -20)
        /// gives margin (215, 380).
        /// </summary>
        private double initWidth = 200;
        private double initHeigh = 400;
        /// <summary>
        /// Grab point, measured relative to image_open rather than to the window.
        /// </summary>
        private System.Windows.Point previousMousePoint = new System.Windows.Point(0, 0);

        public PlayerShowEditor()
        {
            InitializeComponent();
            this.Title = this.Title + Util.GetWebsiteStr();
        }

        /// <summary>
        /// Converts a GDI bitmap to a frozen WPF BitmapImage by encoding it as PNG into memory and
        /// decoding it again. It also changes the passed bitmap: black pixels become transparent
        /// and its DPI is set.
        /// </summary>
        internal static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            bitmap.MakeTransparent(System.Drawing.Color.Black);
            // The DPI is written into the PNG and affects WPF's natural size. grid_drop sets Width
            // and Height to the pixel size explicitly.
            bitmap.SetResolution(72f, 72f);

            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                // OnLoad makes EndInit read the whole stream, so the image stays valid after the
                // using block disposes ms.
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze(); // 冻结图像以提高性能
            }

            return bitmapImage;
        }


        private void grid_drop(object sender, System.Windows.DragEventArgs e)
        {
            // Only the first dropped file is used. A drop that carries no file list, or a file
            // that is not an image, changes nothing.
            System.Array files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as System.Array;
            if (files == null || files.Length == 0)
            {
                return;
            }
            // Full path of the first dropped item.
            string dropped_path = files.GetValue(0).ToString();
            Console.WriteLine("fileName ==== " + dropped_path);
            try
            {
                // Throws for anything GDI+ cannot load as an image, which leads to the message
                // below. The bitmap is disposed afterwards, but the converted BitmapImage holds
                // its own decoded copy.
                using (Bitmap originalBitmap = new Bitmap(dropped_path, false))
                {
                    image_open.Source = BitmapToBitmapImage(originalBitmap);

                    // Explicit pixel size, so the displayed size does not depend on the image's
                    // DPI.
                    image_open.Width = originalBitmap.Width;
                    image_open.Height = originalBitmap.Height;
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("请放入图片！");
                return;
            }
            // Path and labels change only after the image loaded, so a failed drop keeps the
            // previous image's state.
            this.file_path = dropped_path;
            this.textblock.Text = "文件位置： " + this.file_path;
            this.lable_name.Content = Path.GetFileNameWithoutExtension(this.file_path);

            this.InitPngPos(this.file_path);
        }

        /// <summary>
        /// Sets saveName and looks up a stored offset for it in equip_offest.txt next to the image.
        /// The file maps each name to an object with "x" and "y". If the file is missing, is not
        /// valid JSON, or has no entry with both keys, the margin is left as it was.
        /// </summary>
        private void InitPngPos(string filePath)
        {
            string dir = System.IO.Path.GetDirectoryName(filePath);
            string pngName = Path.GetFileNameWithoutExtension(filePath);
            this.saveName = pngName;

            string txtPath = Path.Combine(dir, "equip_offest.txt");
            if (File.Exists(txtPath))
            {
                var fs = File.OpenText(txtPath);
                Dictionary<string, Dictionary<string, int>> dic;
                var text = fs.ReadToEnd();
                fs.Close();
                try
                {
                    // An empty file or the literal null deserializes to null, which is replaced by
                    // an empty dictionary.
                    dic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(text) ?? new Dictionary<string, Dictionary<string, int>>();
                } catch(Exception ex)
                {
                    dic = new Dictionary<string, Dictionary<string, int>>();
                }
               
                if (
                    dic.TryGetValue(pngName, out Dictionary<string, int> tmp) &&
                    tmp.TryGetValue("x", out int x) &&
                    tmp.TryGetValue("y", out int y)
                )
                {
                    // Stored offset x = 15, y = -20 becomes margin (215, 380).
                    image_open.Margin = new Thickness(x + initWidth, y + initHeigh, 0, 0);
                    offset_pos.Content = "偏移坐标：X = " + x + " ； Y = " + y;
                }
            }
        }

        private void img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = true;
            previousMousePoint = e.GetPosition(image_open);
        }
        private void img_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseLeftButtonDown = false;
        }

        /// <summary>
        /// Moves the image by a delta and shows the resulting offset. For example, margin left 215
        /// with _x = -10 becomes 205, and the label shows X = 5.
        /// </summary>
        private void SetPos(double _x, double _y)
        {
            double x = image_open.Margin.Left;
            double y = image_open.Margin.Top;
            image_open.Margin = new Thickness(x + _x, y + _y, 0, 0);

            this.offset_pos.Content = "坐标：X = " + (x + _x - initWidth) + " ； Y = " + (y + _y - initHeigh);
        }

        /// <summary>
        /// Inverse of the origin shift: margin (215, 380) gives offset (15, -20).
        /// </summary>
        private System.Windows.Point GetPos()
        {
            double x = image_open.Margin.Left - initWidth;
            double y = image_open.Margin.Top - initHeigh;
            return new System.Windows.Point(x, y);
        }

        private void img_MouseMove(object sender, MouseEventArgs e)
        {
            // previousMousePoint is not updated here. Positions are relative to image_open, which
            // moves by the same delta, so each reading is compared with the original grab point.
            if (isMouseLeftButtonDown)
            {
                System.Windows.Point currentMousePoint = e.GetPosition(image_open);
                // The casts truncate toward zero, so a move of less than one unit in a single
                // event produces no shift.
                int offsetX = (int)(currentMousePoint.X - previousMousePoint.X);
                int offsetY = (int)(currentMousePoint.Y - previousMousePoint.Y);
                this.SetPos(offsetX, offsetY);
                var tmpPos = this.GetPos();
            }
        }



        private void img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = false;
        }

        /// <summary>
        /// Ctrl+arrow moves by 10 and a plain arrow by 1. Down increases Y because a larger top
        /// margin is lower on screen. The Ctrl branches come first because the plain arrow tests
        /// would also match Ctrl+arrow.
        /// </summary>
        private void p_keydown(object sender, KeyEventArgs e)
        {
            if (this.file_path != null && this.file_path.Length > 0)
            {
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Left)
                {
                    this.SetPos(-10, 0);
                }
                else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Right)
                {
                    this.SetPos(10, 0);
                }
                else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Down)
                {
                    this.SetPos(0, 10);
                }
                else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == Key.Up)
                {
                    this.SetPos(0, -10);
                }

                else if (e.Key == Key.Left)
                {
                    this.SetPos(-1, 0);
                }
                else if (e.Key == Key.Right)
                {
                    this.SetPos(1, 0);
                }
                else if (e.Key == Key.Down)
                {
                    this.SetPos(0, 1);
                }
                else if (e.Key == Key.Up)
                {
                    this.SetPos(0, -1);
                }

                // Space saves the current offset, the same as the save button.
                if (e.Key == Key.Space)
                {
                    this.create_file();
                }
                // Clears the image and the path, which disables these keys until the next drop.
                // The margin and saveName are kept.
                if (e.Key == Key.Delete || e.Key == Key.Back)
                {
                    this.image_open.Source = null;
                    this.file_path = null;
                    this.file_name.Content = "文件： ";
                }
            }
        }

        /// <summary>
        /// Uses the WinForms colour dialog and copies the chosen colour channel by channel into a
        /// WPF brush, shared by the canvas and the button.
        /// </summary>
        private void choise_color(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SolidBrush mysolidbrush = new SolidBrush(colorDialog.Color);
                System.Windows.Media.SolidColorBrush mysolidcolorbrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(mysolidbrush.Color.A, mysolidbrush.Color.R, mysolidbrush.Color.G, mysolidbrush.Color.B));
                this.image_canvas.Background = mysolidcolorbrush;
                this.color_btn.Background = mysolidcolorbrush;
            }
        }
        /// <summary>
        /// Opens a new MainWindow centred over this window, then hides this one.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e)
        {
            var mainWindow = new MainWindow();
            mainWindow.Left = this.Left + (this.Width - mainWindow.Width) / 2;
            mainWindow.Top = this.Top + (this.Height - mainWindow.Height) / 2;
            mainWindow.Show();
            this.Hide();
        }

        /// <summary>
        /// Runs while the window is closing and does not cancel it. It opens a new MainWindow
        /// centred where this one was.
        /// </summary>
        private void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var mainWindow = new MainWindow();
            mainWindow.Left = this.Left + (this.Width - mainWindow.Width) / 2;
            mainWindow.Top = this.Top + (this.Height - mainWindow.Height) / 2;
            mainWindow.Show();
        }

        /// <summary>
        /// Saves into the image's parent folder, with the offset from GetPos truncated to int.
        /// Exceptions from this path, such as a null file_path, are shown as a message box.
        /// </summary>
        private void create_file()
        {
            try
            {
                var dir = System.IO.Directory.GetParent(file_path);                
                Console.WriteLine("fileName ===== " + dir.FullName);
                var pos = this.GetPos();
                // saveName and file_path both come from the same dropped path, so the entry
                // matches the key InitPngPos looks up.
                this.saveOffset(dir.FullName, this.saveName, (int)pos.X, (int)pos.Y);
                System.Windows.MessageBox.Show("生成成功!");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btn_save(object sender, RoutedEventArgs e)
        {
            create_file();
        }

        /// <summary>
        /// Hides this window and opens a new PlayerShowEditorOld.
        /// </summary>
        private void ChangePlayerOld(object sender, RoutedEventArgs e)
        {

            this.Hide();
            PlayerShowEditorOld p = new PlayerShowEditorOld();
            p.Show();
        }
        /// <summary>
        /// Shows a folder picker starting at path_dir. It returns the chosen folder on OK,
        /// otherwise path_dir unchanged.
        /// </summary>
        public string GetButton_Click(string path_dir)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            var source = System.Windows.PresentationSource.FromVisual(this);
            dialog.Description = "请选择文件夹";
            //选择目录对话框的初始目录
            string dict = path_dir;
            dialog.ShowNewFolderButton = true;//设置否包含创建新文件夹按钮
            dialog.SelectedPath = dict;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)//弹出选择目录对话框
            {
                //返回选择的文件路径
                dict = dialog.SelectedPath.ToString();
            }
            return dict;
        }
        /// <summary>
        /// Puts the chosen folder in textbox1 and shows the canvas once the text is non-empty.
        /// </summary>
        private void open_file(object sender, RoutedEventArgs e)
        {
            textbox1.Text = GetButton_Click(textbox1.Text.ToString());
            if(this.textbox1.Text.Length > 0)
            {
                this.image_canvas.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads the whole file. Empty content gives an empty dictionary. Otherwise
        /// JavaScriptSerializer parses it, with nested objects coming back as dictionaries. Parse
        /// errors are rethrown with a prefixed message, which saveOffset catches.
        /// </summary>
        private Dictionary<string, object> JsonToDictionary(string path)
        {
            var jsonData = File.ReadAllText(path);
            Console.WriteLine("jsonData ==== " + jsonData);
            if( jsonData == null || jsonData.Length == 0)
            {
                return new Dictionary<string, object>();
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            try
            {
                Dictionary<string, object> jsonDict = serializer.Deserialize<Dictionary<string, object>>(jsonData);
                return jsonDict;
            }
            catch (Exception ex)
            {
                throw new Exception("读取错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 if the file does not exist, 2 if _lopen returns HFILE_ERROR, and 1 if it
        /// opened, closing the handle again.
        /// </summary>
        public static int IsFileOpen(string path)
        {
            string fname = path;

            //先判断文件是否存在
            if (!System.IO.File.Exists(fname))
            {
                return 0;
            }
            IntPtr vHandle = _lopen(fname, OF_READWRITE | OF_SHARE_DENY_NONE);
            if (vHandle == HFILE_ERROR)
            {
                return 2;
            }
            CloseHandle(vHandle);
            return 1;
        }
        /// <summary>
        /// 保存当前修改的偏移信息
        /// </summary>
        /// <param name="input_path">目标文件夹</param>
        /// <param name="filename">文件名</param>
        /// <param name="offsetx">偏移x</param>
        /// <param name="offsety">偏移y</param>
        public void saveOffset(string input_path, string filename, int offsetx, int offsety)
        {

            try
            {
                Console.WriteLine("input_path ==== " + input_path);

                // The same file InitPngPos reads, in the folder passed in.
                var save_path = Path.Combine(input_path, "equip_offest.txt");
                Dictionary<string, object> jsonAttr = new Dictionary<string, object>();
                if (File.Exists(save_path))
                {
                    // Resets attributes such as read-only before reading and rewriting.
                    File.SetAttributes(save_path, FileAttributes.Normal);
                    jsonAttr = JsonToDictionary(save_path);
                }
                else if (!File.Exists(save_path))
                {
                    // Creates an empty file and closes its handle at once. jsonAttr stays empty.
                    File.Create(save_path).Close();
                    File.SetAttributes(save_path, FileAttributes.Normal);
                }
                Dictionary<string, int> pos = new Dictionary<string, int>();
                // Removing the old entry first keeps the Add below from throwing on a duplicate
                // key.
                if (jsonAttr.ContainsKey(filename))
                {
                    jsonAttr.Remove(filename);
                }
                Console.WriteLine("offsetx === " + offsetx + " offsety ==== " + offsety);
                // An offset of (0, 0) is only removed, not written. InitPngPos then finds no entry
                // and leaves the margin unchanged.
                if(offsetx != 0 || offsety != 0)
                {
                    pos.Add("x", offsetx);
                    pos.Add("y", offsety);

                    jsonAttr.Add(filename, pos);
                }
                

                // Only warns. Saving continues, and if the file is still locked the FileStream
                // below throws and the catch reports it.
                if(IsFileOpen(save_path) == 2)
                {
                    System.Windows.MessageBox.Show("equip_offest.txt文件被占用！");
                }

                File.SetAttributes(save_path, FileAttributes.Normal);

                // FileMode.Create truncates the file, so the whole dictionary, other images'
                // entries included, is written as indented JSON.
                using (FileStream fs = new FileStream(save_path, FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    StreamWriter sw = new StreamWriter(fs);

                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(jsonAttr, Newtonsoft.Json.Formatting.Indented); 
                    sw.WriteLine(json);//开始写入值
                    sw.Close();
                    fs.Dispose();
                    fs.Close();
                }
            }
            catch (Exception exx)
            {
                System.Windows.MessageBox.Show("保存错误: " + exx.Message);
            }
        }

        /// <summary>
        /// Moves modelImg to a fixed margin, disables this checkbox, and re-enables and unchecks
        /// the other one. CBsel2 does the mirror image, so only one of the two stays checked.
        /// </summary>
        private void CBsel(object sender, RoutedEventArgs e)
        {
            this.modelImg.Margin = new Thickness(252, 405, 0, 0);
            this.CBWeapin.IsEnabled = false;
            if (CBCloth != null)
            { 
                this.CBCloth.IsEnabled = true;
                this.CBCloth.IsChecked = false;
            }
        }
        private void CBsel2(object sender, RoutedEventArgs e)
        {
            this.modelImg.Margin = new Thickness(249, 402, 0, 0);
            this.CBCloth.IsEnabled = false;
            if(CBWeapin != null) { 
                this.CBWeapin.IsChecked = false;
                this.CBWeapin.IsEnabled = true;
            }
        }
    }
}
