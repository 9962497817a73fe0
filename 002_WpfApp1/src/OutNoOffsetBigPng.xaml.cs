/*
 * Lets the user pick an input and an output folder, both saved through Util as they are typed or
 * chosen, then on start finds every .png under the input folder on a BackgroundWorker. Each image
 * is pasted onto a 1024x1024 canvas at the centre plus an offset read from a matching .txt file,
 * and saved under a subfolder of the output folder. BtnCommandClicked sets inPath and outPath,
 * DoWork_Handler sets relOffsetDir and proMaxNum, and OutComPng reads all of them for each file.
 * Progress is reported as a file count and turned into a percentage on the UI thread.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace WpfApp1
{
    public partial class OutNoOffsetBigPng : Window
    {
        /// <summary>
        /// Key under which this window's input and output paths are saved and looked up through
        /// Util.
        /// </summary>
        private const string FolderName = "OutNoOffsetBigPng";

        public OutNoOffsetBigPng()
        {
            InitializeComponent();
        }


        private void UiLoaded(object sender, RoutedEventArgs e)
        {
            Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev", "\\anim");
            textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalOut", "");
        }

        /// <summary>
        /// 选择路径
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            dialog.ShowNewFolderButton = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dialog.SelectedPath;
            }
        }
        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            dialog.ShowNewFolderButton = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// 路径收集
        /// </summary>
        private void TextChanged1(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Runs on every text change, so each edit of the box is saved at once.
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }
        private void TextChanged2(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }

        /// <summary>
        /// 进度条状态
        /// </summary>
        public void SetProcedureState(bool state)
        {
            // Resets the bar and label before and after a run; hiding the start button while
            // running keeps a second run from being started.
            progressBar1.Value = 0;
            progressBar1.Maximum = 100;
            LabelProgress.Content = "0%";
            if (state)
                btnStart.Visibility = System.Windows.Visibility.Hidden;
            else
                btnStart.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Window mainWindow = new MainWindow();
            // Centres the new main window over this one, e.g. this window at Left 100 and 800 wide
            // with a main window 400 wide gives Left 300.
            mainWindow.Left = this.Left + (this.Width - mainWindow.Width) / 2;
            mainWindow.Top = this.Top + (this.Height - mainWindow.Height) / 2;
            mainWindow.Show();
        }

        /// <summary>
        /// 开始处理
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                System.Windows.MessageBox.Show("请输入导入目录！");
                return;
            }
            if (!Directory.Exists(textBox1.Text))
            {
                System.Windows.MessageBox.Show("导入目录错误！");
                return;
            }
            if (string.IsNullOrEmpty(textBox2.Text))
            {
                System.Windows.MessageBox.Show("请输入导出目录！");
                return;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                System.Windows.MessageBox.Show("导出目录错误！");
                return;
            }
            SetProcedureState(true);
            inPath = textBox1.Text;
            // Takes the last segment of the input path, e.g. C:\a\anim gives "anim", so output
            // goes to <output>\anim; a name like "anim.v2" gives "anim".
            string fileName1 = Path.GetFileNameWithoutExtension(textBox1.Text);
            outPath = Path.Combine(textBox2.Text, fileName1);
            // When the output folder is the input's parent, outPath would be the input folder
            // itself, so "_tmp2" is added to avoid writing over the source images.
            if (inPath == outPath)
            {
                outPath = Path.Combine(textBox2.Text, fileName1 + "_tmp2");
            }
            Util.CreateDir(outPath);
            BackgroundWorker bgWorker = new BackgroundWorker();
            //定义此对象允许进度更改
            bgWorker.WorkerReportsProgress = true;
            //定义此对象允许取消
            bgWorker.WorkerSupportsCancellation = true;
            //为后台操作指定事件处理程序。
            bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
            if (bgWorker.IsBusy != true)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 进度条
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar1.Maximum = proMaxNum;
            progressBar1.Value = args.ProgressPercentage;
            // Turns the file count into a percentage, e.g. 3 of 12 files gives 25.0%; the int
            // product is divided by the double Maximum, so the result keeps its fraction.
            double a = args.ProgressPercentage * 100 / progressBar1.Maximum;
            a = Math.Round(a, 2);
            // Capped at 99.8 so the label does not read 100% while the worker is still running.
            a = a > 99.8 ? 99.8 : a;
            LabelProgress.Content = a.ToString("F1") + "%";

        }

        /// <summary>
        /// Total number of PNG files; written on the worker thread before the first progress report
        /// and read in ProgressChanged_Handler.
        /// </summary>
        double proMaxNum;

        private string inPath;
        private string outPath;
        private string relOffsetDir;

        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int filecount = 0;
            // Reset on each run; Pos is checked after Placements, so Pos wins when both exist, and
            // the value stays empty when neither exists.
            relOffsetDir = string.Empty;

            string path2 = Path.Combine(inPath, "Pos");
            string path3 = Path.Combine(inPath, "Placements");
            if (Directory.Exists(path3))
            {
                relOffsetDir = path3;
            }
            if (Directory.Exists(path2))
            {
                relOffsetDir = path2;
            }
            // Matches .png in any letter case in all subfolders.
            var files = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            proMaxNum = files.Count();

            foreach (string file in files)
            {
                filecount++;
                // Passes the file number, not a percentage; ProgressChanged_Handler divides it by
                // proMaxNum.
                worker.ReportProgress(filecount);
                // An exception here ends the run, and RunWorkerCompleted_Handler shows its
                // message.
                OutComPng(file);
            }
        }

        /// <summary>
        /// 结束
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                System.Windows.MessageBox.Show(args.Error.Message, "错误");
                return;
            }
            // Opens the output folder only when the run ended without error.
            System.Diagnostics.Process.Start(outPath);
            System.Windows.MessageBox.Show("运行成功", "消息");
        }

        /// <summary>
        /// 输出图片
        /// </summary>
        private void OutComPng(string pngPath)
        {
            int offsetX = 0;
            int offsetY = 0;

            // The offset file is matched by file name alone; with an empty relOffsetDir the bare
            // name is looked up relative to the current directory.
            string offsetFile = Path.Combine(relOffsetDir, Path.GetFileNameWithoutExtension(pngPath) + ".txt");
            if (File.Exists(offsetFile))
            {
                // The first line is X and the second is Y; empty lines are dropped, and a missing
                // or unparsable value leaves that offset at 0.
                string[] arrays2 = File.ReadAllText(offsetFile, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                int targetX = 0;
                int targetY = 0;
                if (arrays2.Length > 0)
                    int.TryParse(arrays2[0], out targetX);
                if (arrays2.Length > 1)
                    int.TryParse(arrays2[1], out targetY);
                offsetX = targetX;
                offsetY = targetY;
            }
            var bmp1 = new System.Drawing.Bitmap(pngPath, false);

            var bmp = new System.Drawing.Bitmap(1024, 1024);

            //画新的
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
            // The offset is measured from the canvas centre: a 60x100 image with offset -30,-50 is
            // placed at 482,462, centred. Parts outside the 1024 canvas are clipped, and the image
            // is not scaled.
            g.DrawImage(bmp1, new System.Drawing.Rectangle(512 + offsetX, 512 + offsetY, bmp1.Width, bmp1.Height), new System.Drawing.Rectangle(0, 0, bmp1.Width, bmp1.Height), System.Drawing.GraphicsUnit.Pixel);

            // Output is flat under outPath by file name, so a later PNG with the same name in
            // another subfolder replaces an earlier one.
            string outFile = Path.Combine(outPath, Path.GetFileName(pngPath));
            bmp.Save(outFile);

            g.Dispose();
            bmp1.Dispose();
            bmp.Dispose();
        }
    }
}
