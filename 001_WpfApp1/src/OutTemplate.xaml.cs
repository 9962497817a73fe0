/*
 * Builds a mask image for every .png under a chosen folder and writes it into a matching folder
 * tree under the output location. OutClick checks the input, saves both paths and creates an
 * output folder named after the input folder. It then collects the .png files into filesList and
 * starts a BackgroundWorker. The worker maps each file to its output path and calls ExImage, which
 * layers the image processed by GeneralConvert on top of the white backdrop from GeneralBg. Both
 * bitmap methods dispose the bitmap they receive and return a new one, so callers must keep the
 * return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Linq;

namespace WpfApp1
{
    public partial class OutTemplate
    {
        /// <summary>
        /// Key under which Util keeps this window's input and output folders.
        /// </summary>
        private const string FolderName = "OutTemplate";

        private string inPath;
        private string outPath;
        /// <summary>
        /// Set by OutClick on the UI thread before the worker starts; the worker only reads them.
        /// </summary>
        private IEnumerable<string> filesList;


        public OutTemplate()
        {
            InitializeComponent();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");
        }

        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }
        void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = folderDialog.SelectedPath;
            }
        }

        void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = folderDialog.SelectedPath;
            }
        }

        void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }


        /// <summary>
        /// Resets the bar and label in both cases; the Out button is hidden while a run is in
        /// progress, which stops a second run from starting.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar.Value = 0;
            LabelProgress.Content = "0%";
            if (state)
            {
                btnOut.Visibility = Visibility.Hidden;
            }
            else
            {
                btnOut.Visibility = Visibility.Visible;
            }
        }

        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar.Value = args.ProgressPercentage;
            // With Maximum 40 and progress 10, 1000 / 40.0 gives 25, shown as "25.00%".
            double d = args.ProgressPercentage * 100 / progressBar.Maximum;
            d = Math.Round(d, 2) > 100 ? 100 : Math.Round(d, 2);
            string s = string.Format("{0:00.00}%", d);
            LabelProgress.Content = s;
        }

        private void OutClick(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("客户端路径错误!", "提示");
                return;
            }
            Util.CheckDir(textBox2.Text);
            SetProcedureState(true);
            SaveVersions();
            inPath = textBox1.Text;
            // The input folder's own name is kept: input "C:\in\icons" with output "C:\out" gives
            // "C:\out\icons".
            outPath = Path.Combine(textBox2.Text, Path.GetFileName(inPath));
            Util.CreateDir(outPath);

            // Only .png files, in any letter case, at any depth.
            filesList = System.IO.Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            progressBar.Maximum = filesList.Count();
            BackgroundWorker asyncTask = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            asyncTask.DoWork += worker1Handler;
            asyncTask.RunWorkerCompleted += worker1Completed;
            asyncTask.ProgressChanged += ProgressChanged_Handler;
            asyncTask.RunWorkerAsync();
        }

        private void worker1Handler(object sender, DoWorkEventArgs args)
        {
            int index = 0;
            BackgroundWorker helperBW = sender as BackgroundWorker;
            foreach (var file in filesList)
            {
                var outPath = file.Replace(inPath, this.outPath);
                Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                ExImage(file, outPath);
                index++;
                // The count is raised before reporting, so the last report equals Maximum and the
                // label reaches 100%.
                helperBW.ReportProgress(index);
            }
        }

        private void worker1Completed(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            // An exception thrown in the worker arrives here through args.Error and is shown
            // instead of the success message.
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.Message, "错误");
                return;
            }
            MessageBox.Show("导出完成", "成功");
        }

        /// <summary>
        /// Writes a mask of the image. Pixels that were fully opaque become transparent. Fully
        /// transparent pixels become white, and partly transparent pixels are blended over white. A
        /// missing file is skipped quietly.
        /// </summary>
        public void ExImage(string imagePath, string outPath)
        {
            if (!File.Exists(imagePath))
            {
                return;
            }
            Bitmap bitmap1 = new Bitmap(imagePath);
            // Reassigned because GeneralBg disposes the bitmap it is given and returns a new one.
            bitmap1 = GeneralBg(bitmap1);
            Graphics g1 = Graphics.FromImage(bitmap1);
            //加载第二张图，并保存到容器中2  
            Bitmap bitmap2 = new Bitmap(imagePath);
            bitmap2 = GeneralConvert(bitmap2);
            // Drawing blends by alpha. An originally opaque pixel is clear in both layers and
            // stays clear. A pixel with alpha 0 shows the white backdrop. A half-transparent red
            // pixel tints the white halfway toward red.
            g1.DrawImage(bitmap2, new Rectangle(0, 0, bitmap2.Width, bitmap2.Height), new Rectangle(0, 0, bitmap2.Width, bitmap2.Height), GraphicsUnit.Pixel);
            g1.Dispose();
            if (bitmap2 != null)
            {
                bitmap2.Dispose();
            }
            if (bitmap1 != null)
            {
                bitmap1.Save(outPath);
                bitmap1.Dispose();
            }
        }

        /// <summary>
        /// Makes every fully opaque pixel transparent black and leaves all other pixels as they
        /// were.
        /// </summary>
        public Bitmap GeneralConvert(Bitmap mybm)
        {
            //通过内存映射来读取图片信息,锁定Bitmap上下文,设定的是读写模式.
            BitmapData data = mybm.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            //将图片数据读取到byte数组中.
            byte[] bmpBytes = new byte[mybm.Width * mybm.Height * 4];
            // At 32 bits per pixel each row is exactly width times four bytes, so one copy covers
            // the whole image.
            Marshal.Copy(data.Scan0, bmpBytes, 0, bmpBytes.Length);
            //读取的方向是从左到右,从上往下,一个像素连续记录为b,g,r,a值,这样的四个字节记录一个像素.
            unsafe
            {
                fixed (byte* p_bmp = &(bmpBytes[0]))
                {
                    for (int i = 0; i < bmpBytes.Length; i += 4)
                    {
                        byte blue = p_bmp[i];
                        byte green = p_bmp[i + 1];
                        byte red = p_bmp[i + 2];
                        byte alpha = p_bmp[i + 3];
                        // Only alpha 255 counts as opaque; a pixel at 254 is kept unchanged.
                        if (alpha == 0xff)
                        {
                            p_bmp[i] = 0;
                            p_bmp[i + 1] = 0;
                            p_bmp[i + 2] = 0;
                            p_bmp[i + 3] = 0;
                        }
                    }
                }
            }
            //将内存中的数据再还原到这个Bitmap的上下文中,解除内存映射和上下文锁定
            mybm.UnlockBits(data);
            //重新创建一个新的32位图片
            Bitmap bm = new Bitmap(mybm.Width, mybm.Height);
            //获取这个位图的上下文,并将内存中的数据设置到这个上下文中,解除内存映射.
            data = bm.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // new Bitmap(width, height) is 32bpp ARGB, so the byte layout copied back matches the
            // one read out.
            Marshal.Copy(bmpBytes, 0, data.Scan0, bmpBytes.Length);
            //释放原来的Bitmap资源,并解除上下文的锁定.
            mybm.Dispose();
            bm.UnlockBits(data);
            //返回新的位图
            return bm;
        }

        /// <summary>
        /// Makes a two-level backdrop: fully opaque pixels become transparent black, and every
        /// other pixel, even one with alpha 254, becomes opaque white.
        /// </summary>
        public Bitmap GeneralBg(Bitmap mybm)
        {
            //通过内存映射来读取图片信息,锁定Bitmap上下文,设定的是读写模式.
            BitmapData data = mybm.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            //将图片数据读取到byte数组中.
            byte[] bmpBytes = new byte[mybm.Width * mybm.Height * 4];
            Marshal.Copy(data.Scan0, bmpBytes, 0, bmpBytes.Length);
            //读取的方向是从左到右,从上往下,一个像素连续记录为b,g,r,a值,这样的四个字节记录一个像素.
            unsafe
            {
                fixed (byte* p_bmp = &(bmpBytes[0]))
                {
                    for (int i = 0; i < bmpBytes.Length; i += 4)
                    {
                        byte blue = p_bmp[i];
                        byte green = p_bmp[i + 1];
                        byte red = p_bmp[i + 2];
                        byte alpha = p_bmp[i + 3];
                        if (alpha == 0xff)
                        {
                            p_bmp[i] = 0;
                            p_bmp[i + 1] = 0;
                            p_bmp[i + 2] = 0;
                            p_bmp[i + 3] = 0;
                        }
                        else
                        {
                            p_bmp[i] = 255;
                            p_bmp[i + 1] = 255;
                            p_bmp[i + 2] = 255;
                            p_bmp[i + 3] = 255;
                        }
                    }
                }
            }
            //将内存中的数据再还原到这个Bitmap的上下文中,解除内存映射和上下文锁定
            mybm.UnlockBits(data);
            //重新创建一个新的32位图片
            Bitmap bm = new Bitmap(mybm.Width, mybm.Height);
            //获取这个位图的上下文,并将内存中的数据设置到这个上下文中,解除内存映射.
            data = bm.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // The result is a new bitmap built from the changed bytes; the input bitmap is
            // disposed just after.
            Marshal.Copy(bmpBytes, 0, data.Scan0, bmpBytes.Length);
            //释放原来的Bitmap资源,并解除上下文的锁定.
            mybm.Dispose();
            bm.UnlockBits(data);
            //返回新的位图
            return bm;
        }

    }
}
