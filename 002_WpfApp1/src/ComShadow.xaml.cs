/*
 * Composites each image in an input folder with the same-named image in a second folder and writes
 * the result to an output folder, together with a placement text file holding the new origin.
 * Pressing start copies the UI values into fields and then runs DoWork_Handler on a
 * BackgroundWorker, which builds offset maps with ReadOffset and calls OutComPng for each pair.
 * Images with no partner are copied or converted on their own, and their placement file is copied.
 * Progress and completion come back to the UI through the worker's events. A fading message label
 * driven by a two-second timer is also set up here.
 */
using System.Threading;
using System.Windows;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System;
using System.Drawing;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace WpfApp1
{
    public partial class ComShadow : Window
    {
        private const string FolderName = "ComShadow";

        /// <summary>
        /// Grey value passed to the shadow recolouring step; 255 means the shadow image is left
        /// unchanged. A value that fails to parse keeps the previous one.
        /// </summary>
        private byte shadowColor = 255;

        // 定义后台工作者
        BackgroundWorker bgWorker;

        /// <summary>
        /// These four fields hold a snapshot of the UI inputs taken on the UI thread, because
        /// DoWork_Handler runs on a worker thread and WPF controls may only be read from the thread
        /// that owns them.
        /// </summary>
        string inPath;
        string shadowPath;
        bool? isCbMesF;
        string outPath;

        /// <summary>
        /// Both maps are keyed by image file name without extension. A missing key reads as
        /// Point(0,0) in OutComPng.
        /// </summary>
        Dictionary<string, Point> pngOffsetDic;//offset文件字典
        Dictionary<string, Point> shadowOffsetDic;//offset文件字典

        /// <summary>
        /// One-shot delay: when it fires, HandleTime2 stops it and fades the message out.
        /// </summary>
        private System.Windows.Forms.Timer _timerGetTime2;

        /// <summary>
        /// Filled by InitzIndex for keys 0 to 599; only consulted when comType is 2.
        /// </summary>
        private Dictionary<int, bool> zDic;
        /// <summary>
        /// Set to 1 or 2 by the radio buttons; 2 enables the layer-order switch in OutComPng.
        /// </summary>
        private int comType = 1;

        public ComShadow()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
            this.textBox1.Text = FolderPathHelper.GetLastPath(FolderName, "input");
            this.textBox2.Text = FolderPathHelper.GetLastPath(FolderName, "output");
            this.tBShadow.Text = FolderPathHelper.GetLastPath(FolderName, "tBShadow");
            var str = FolderPathHelper.GetLastPath(FolderName, "tbout3");
            // The saved value is shown only if it parses as a byte, so the field keeps its default
            // otherwise.
            if (byte.TryParse(str, out var color))
            {
                this.tbout3.Text = str;
            }

            _timerGetTime2 = new System.Windows.Forms.Timer();
            _timerGetTime2.Tick += new EventHandler(HandleTime2);
            _timerGetTime2.Interval = 2000;  // 2秒
            InitzIndex();
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reopens the main window centred over this one, e.g. Left 100, Width 800 and a
            // 600-wide main window give Left 100 + (800 - 600) / 2 = 200.
            Window win = new MainWindow();
            win.Left = this.Left + (this.Width - (win.Width)) / 2;
            win.Top = this.Top + (this.Height - (win.Height)) / 2; 
            win.Show();
        }
        public string GetButton_Click(string pathType)  //选择游戏文件夹
        {
            System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();
            folder.Description = "请选择文件夹";
            folder.ShowNewFolderButton = true;
           
            string path = "";
            try
            {
                // The dialog starts at the last saved path. If the user cancels, that saved path
                // is returned, so the bound text box reverts to it rather than keeping any typed
                // text.
                path = FolderPathHelper.GetLastPath(FolderName, pathType);
            }
            catch (System.Exception ex)
            {

                MessageBox.Show($"获取路径失败：{ex}");
                // After the message is shown, the exception is rethrown to the caller.
                throw;
            }
            folder.SelectedPath = path;

            if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = folder.SelectedPath;
            }
            return path;
        }

        private void SaveVersions()
        {
            // Persists the four fields under this window's folder name, so the constructor can
            // restore them next time.
            Util.SaveFolderPath(FolderName, "input", this.textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", this.textBox2.Text);
            Util.SaveFolderPath(FolderName, "tBShadow", this.tBShadow.Text);
            Util.SaveFolderPath(FolderName, "tbout3", this.tbout3.Text);
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            this.textBox1.Text = this.GetButton_Click("input");
        }

        private void BtnOutFileClicked(object sender, RoutedEventArgs e)
        {
            this.textBox2.Text = this.GetButton_Click("output");
        }
        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            this.tBShadow.Text = this.GetButton_Click("tBShadow");
        }
        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            mesShow.Visibility = Visibility.Collapsed;
        }

        public void HandleTime2(Object myObject, EventArgs myEventArgs)
        {
            // Stopped first so the tick runs once per ShowMessageLable call.
            _timerGetTime2.Stop();
            DoubleAnimation StoryboardOpacity = new DoubleAnimation();
            StoryboardOpacity.From = 1;
            StoryboardOpacity.To = 0;
            StoryboardOpacity.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            StoryboardOpacity.Completed += new EventHandler(AnimationHeightCompleted);

            mesShow.BeginAnimation(UIElement.OpacityProperty, StoryboardOpacity);
        }

        private void ShowMessageLable(string str)
        {
            MessageLable.Content = str;
            // Opacity is reset before the element becomes visible so the fade-in starts from fully
            // transparent.
            mesShow.Opacity = 0;
            mesShow.Visibility = Visibility.Visible;
            DoubleAnimation StoryboardOpacity = new DoubleAnimation();
            StoryboardOpacity.From = 0;
            StoryboardOpacity.To = 1;
            StoryboardOpacity.Duration = new Duration(TimeSpan.FromSeconds(0.3));

            mesShow.BeginAnimation(UIElement.OpacityProperty, StoryboardOpacity);
            // Stop then Start restarts the two-second countdown, so a new message arriving during
            // an old one stays up for the full interval.
            _timerGetTime2.Stop();
            _timerGetTime2.Start();
        }
        public void SetProcedureState(bool state)
        {
            // Called with true when a run starts, hiding the start button so a second run can't be
            // launched, and with false when it ends. Both calls reset the bar and label to zero.
            this.progressBar.Value = 0;
            this.LabelProgress.Content = "0%";
            if (state)
            {
                this.btnStart.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnStart.Visibility = Visibility.Visible;
            }
        }
        private void InitzIndex()//初始化可复用图片下标
        {
            // Marks each frame index 0–599 as false inside the listed ranges and true everywhere
            // else. For example, 5 (standing) gives false and 407 gives true.
            zDic = new Dictionary<int, bool>();
            for (var i = 0; i <600; i++)
            {
                if ((i >= 0 && i < 8))
                {//人物站立
                    zDic[i] = false;
                }else if ((i >= 40 && i < 64))
                {//人物行走
                    zDic[i] = false;
                }
                else if ((i >= 64 && i < 72))
                {//人物跑动
                    zDic[i] = false;
                }
                else if ((i >= 104 && i < 128))
                {//人物施法
                    zDic[i] = false;
                }
                else if ((i >= 128 && i < 136))
                {//人物攻击
                    zDic[i] = false;
                }
                else if ((i >= 168 && i < 192))
                {//人物挨打
                    zDic[i] = false;
                }
                else if ((i >= 192 && i < 193))
              {//人物死亡
                    zDic[i] = false;
                }
                else if ((i >= 197 && i < 200))
                {//人物骑马站
                    zDic[i] = false;
                }
                else if ((i >= 200 && i < 208))
                {//人物骑马站
                    zDic[i] = false;
                }
                else if ((i >= 240 && i < 264))
                {//骑乘站立
                    zDic[i] = false;
                }
                else if ((i >= 264 && i < 272))
                {//骑乘跑动
                    zDic[i] = false;
                }
                else if ((i >= 304 && i < 328))
                {//骑乘施法
                    zDic[i] = false;
                }
                else if ((i >= 392 && i < 400))
                {//人物骑马跑
                    zDic[i] = false;
                }
                else if ((i >= 432 && i < 456))
                {//骑乘攻击
                    zDic[i] =false ;
                }
                else if ((i >= 456 && i < 458))
                {//骑乘死亡
                    zDic[i] = false;
                }
                else if ((i >= 466 && i < 472))
                {//骑马人物死亡
                    zDic[i] = false;
                }
                else if ((i >= 488 && i < 504))
                {//骑乘挨打
                    zDic[i] = false;
                }
                else if ((i >= 512 && i < 536))
                {//骑乘攻击
                    zDic[i] = false;
                }
                else if ((i >= 576 && i < 600))
                {//人物持续施法
                    zDic[i] = false;
                }
                else
                {
                    zDic[i] = true;
                }
            }
        }
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (this.textBox2.Text.Length == 0 || this.textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！");
                return;
            }
            this.inPath = this.textBox1.Text;
            this.shadowPath = this.tBShadow.Text;
            this.isCbMesF = this.cbMesF.IsChecked;
            // The output goes into a subfolder of the chosen output folder named after the input
            // folder, e.g. input C:\a\monster and output D:\out give D:\out\monster.
            this.outPath = Path.Combine(this.textBox2.Text, Path.GetFileName(inPath));
            Util.CreateDir(outPath);
            if (byte.TryParse(this.tbout3.Text, out var color))
            {
                shadowColor = color;
            }
            this.SetProcedureState(true);
            this.SaveVersions();
            // Only top-level files ending in .png or .bmp count, compared case-insensitively. The
            // bar's maximum is this count.
            var pngFiles = Directory.GetFiles(this.inPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".bmp"));
            this.progressBar.Maximum = pngFiles.Count();
            // 实例化后台对象实例
            bgWorker = new BackgroundWorker();
            // 设置相应属性，以报告进度、并支持异步取消
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            // 添加“后台执行事件”处理程序
            bgWorker.DoWork += new DoWorkEventHandler(this.DoWork_Handler);
            // 添加“进度报告事件”处理程序
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged_Handler);
            // 添加“完成后台事件”处理程序
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RunWorkerCompleted_Handler);
            // A new worker is created on each click, so this check is always true for it. The
            // earlier hidden button is what prevents overlapping runs.
            if (!bgWorker.IsBusy)
            {
                // 异步执行
                bgWorker.RunWorkerAsync();
            }
        }

        // 更新进度
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            this.progressBar.Value = args.ProgressPercentage;
            // The bar holds a file count, not a percentage, so the label converts it, e.g. 50
            // files done of 200 gives 50 * 100 / 200 = 25%.
            var t = args.ProgressPercentage * 100 / (int)this.progressBar.Maximum;
            this.LabelProgress.Content = t.ToString() + "%";
        }

        // 完成后台工作后的相关工作
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            this.SetProcedureState(false);
            // An exception thrown in DoWork_Handler ends the run and arrives here as args.Error,
            // so a failure on one file stops the remaining files.
            bgWorker.CancelAsync();
            if (args.Error != null)
            {
                MessageBox.Show($"运行失败：{args.Error.Message}", "消息");
                return;
            }
            MessageBox.Show("运行成功", "消息");
        }

        // 后台工作
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            // Both maps are rebuilt on each run, so offset files edited between runs are picked
            // up.
            this.pngOffsetDic = ReadOffset(this.inPath);
            this.shadowOffsetDic = ReadOffset(this.shadowPath);
            string pPath =string.Empty;
            string pDir =Path.Combine(this.inPath, "Pos");
            string lDir =Path.Combine( this.inPath, "Placements");
            if (Directory.Exists(lDir))
            {
                pPath = lDir;
            }
            // Checked after Placements, so a Pos folder wins when both exist.
            if (Directory.Exists(pDir))
            {
                pPath = pDir;
            }
            var count = 0;
            foreach (var pngPath in Directory.GetFiles(this.inPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".bmp")))
            {
                // The partner image is found by swapping the input folder prefix in the full path
                // for the shadow folder, so it must have the same file name directly inside the
                // shadow folder.
                var shadowPngPath = pngPath.Replace(this.inPath, this.shadowPath);
                if(File.Exists(shadowPngPath))
                {
                    // Progress is reported only for paired files. Unpaired files fall through to
                    // the plain copy below.
                    count++;
                    bgWorker.ReportProgress(count);
                    OutComPng(pngPath, shadowPngPath);
                    continue;
                }
                //不存在对应的影子
                var pngN = Path.GetFileNameWithoutExtension(pngPath);
                var outPngPath = Path.Combine(outPath, pngN + ".png");
                if (isCbMesF == true)
                {
                   // When the checkbox is ticked, an unpaired image is passed through the same
                   // conversion as paired ones and saved as a new file. Otherwise the file bytes
                   // are copied unchanged.
                   var bitmap = ImageLibraries.GeneralConvert4(new Bitmap(pngPath, false),0);
                    bitmap.Save(outPngPath);
                }
                else
                {
                    File.Copy(pngPath, outPngPath,true);
                }
                var txtPath = Path.Combine(pPath, pngN + ".txt");
                if (File.Exists(txtPath))
                {
                    // The unpaired image keeps its original placement, so its text file is copied
                    // as-is into the output Placements folder.
                    var lsphbpk = Path.Combine(outPath, "Placements");
                    Util.CheckDir(lsphbpk);
                    var lsphbpkAnd = Path.Combine(lsphbpk, pngN + ".txt");
                    File.Copy(txtPath, lsphbpkAnd, true);
                }
            }
        }
        private void OutComPng(string pngPath, string shadowPngPath)
        {
            var pngN = Path.GetFileNameWithoutExtension(pngPath);
            // If an image has no offset entry, its offset stays at (0,0).
            pngOffsetDic.TryGetValue(pngN, out var pngOffset);
            shadowOffsetDic.TryGetValue(pngN, out var shadowOffset);

            var bitmap = new Bitmap(pngPath, false);
            var mapshadow = new Bitmap(shadowPngPath, false);
            if (this.isCbMesF == true)
            {
                bitmap = ImageLibraries.GeneralConvert4(bitmap, 0);
                mapshadow = ImageLibraries.GeneralConvert4(mapshadow, 0);
            }
            // Recolouring happens after the optional conversion, so it applies to the converted
            // shadow.
            if (shadowColor != 255)
            {
               mapshadow =ImageLibraries.GeneralConvertShadow(mapshadow,shadowColor);

            }
            // The canvas is the sum of both sizes plus the largest offset magnitude, so either
            // image fits at any offset. For example, 100x120 and 80x40 with offsets (-30,-60) and
            // (10,-20) give xl 30 and yl 60, for a 210x220 canvas.
            int width = bitmap.Width + mapshadow.Width, height = bitmap.Height + mapshadow.Height;

            var xl = (Math.Abs(pngOffset.X) > Math.Abs(shadowOffset.X) ? Math.Abs(pngOffset.X) : Math.Abs(shadowOffset.X));
            var yl = (Math.Abs(pngOffset.Y) > Math.Abs(shadowOffset.Y) ? Math.Abs(pngOffset.Y) : Math.Abs(shadowOffset.Y));

            var newWidth = width + xl;
            height = height + yl;

            // Shifting both images by (xl, yl) keeps negative offsets on the canvas. In the
            // example, the first image lands at (-30+30, -60+60) = (0,0) and the shadow at
            // (40,40).
            var offset = new Point(xl, yl);
            using (Bitmap map = new Bitmap(newWidth, height))
            {
                Graphics g = Graphics.FromImage(map);
                // In mode 2, a file named by an integer is looked up by its value modulo 600. If
                // that frame is marked true, the first image is drawn first and the second on top
                // of it. For example, "1607" gives 407, which is true. Every other case draws the
                // shadow first and the image over it.
                if (comType == 2 && int.TryParse(pngN, out var peaceN) && zDic.TryGetValue(peaceN%600,out var isOk)&&isOk)
                {//复用武器图片
                    g.DrawImage(bitmap, new Rectangle(pngOffset.X + offset.X, pngOffset.Y + offset.Y, bitmap.Width, bitmap.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                    g.DrawImage(mapshadow, new Rectangle(shadowOffset.X + offset.X, shadowOffset.Y + offset.Y, mapshadow.Width, mapshadow.Height), new Rectangle(0, 0, mapshadow.Width, mapshadow.Height), GraphicsUnit.Pixel);
                }
                else
                {
                    g.DrawImage(mapshadow, new Rectangle(shadowOffset.X + offset.X, shadowOffset.Y + offset.Y, mapshadow.Width, mapshadow.Height), new Rectangle(0, 0, mapshadow.Width, mapshadow.Height), GraphicsUnit.Pixel);
                    g.DrawImage(bitmap, new Rectangle(pngOffset.X + offset.X, pngOffset.Y + offset.Y, bitmap.Width, bitmap.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                }
               
                

                // The result is always saved as PNG under the image's base name, whatever the
                // input format.
                var saveFilePath = Path.Combine(outPath, pngN + ".png");
                map.Save(saveFilePath);

                g.Dispose();
                bitmap.Dispose();
                mapshadow.Dispose();
                map.Dispose();
            }

            var lsphb=Path.Combine(outPath, "Placements"); 
            Util.CheckDir(lsphb);
            // The new placement is the negated shift, e.g. -30 and -60 in the example, one value
            // per line, so consumers can position the enlarged canvas. The file is written in the
            // system default encoding.
            using (FileStream fs = new FileStream(Path.Combine(lsphb,pngN + ".txt"), FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Default);
                sw.WriteLine(-offset.X);
                sw.WriteLine(-offset.Y);
                sw.Flush();
                sw.Close();
            }
        }
        /// <summary>
        /// Returns an empty map when neither a Pos nor a Placements subfolder exists. Pos is
        /// preferred when both exist.
        /// </summary>
        private Dictionary<string, Point> ReadOffset(string cPath)
        {
            var dic = new Dictionary<string, Point>();
            string pPath =string.Empty;
            string pDir = Path.Combine( cPath, "Pos");
            string lDir =Path.Combine( cPath, "Placements");
            if (Directory.Exists(lDir))
            {
                pPath = lDir;
            }
            if (Directory.Exists(pDir))
            {
                pPath = pDir;
            }
            if (!Directory.Exists(pPath))
            {
                return dic;
            }
            foreach (var txtPath in Directory.GetFiles(pPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".txt")))
            {
                var pngN = Path.GetFileNameWithoutExtension(txtPath);
                // Files that Util.ReadOffsetTxt reports as unreadable are skipped, so their images
                // fall back to a (0,0) offset.
                if (Util.ReadOffsetTxt(txtPath, out var x, out var y))
                {
                    // If a key repeats, the first entry read is kept.
                    if (!dic.TryGetValue(pngN, out _))
                    {
                        dic.Add(pngN, new Point(x, y));
                    }
                }
            }

            return dic;
        }


        private void RbChecked1(object sender, RoutedEventArgs e)
        {
            // Mode 1 relabels the two folder fields for monster and shadow images and uses the
            // default shadow-under-image order.
            comType = 1;
            this.lbText1.Content = "怪物目录：";
            this.lbText2.Content = "影子目录：";
        }

        private void RbChecked2(object sender, RoutedEventArgs e)
        {
            // Mode 2 relabels the fields for clothing and weapon images and enables the
            // frame-based layer order in OutComPng.
            comType = 2;
            this.lbText1.Content = "衣服目录：";
            this.lbText2.Content = "武器目录：";
        }
    }
}
