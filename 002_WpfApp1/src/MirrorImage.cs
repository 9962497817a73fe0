/*
 * Mirrors PNG images found anywhere under a chosen folder and writes matching offset text files,
 * from a WPF window. The start button saves the folder path, counts the PNGs to size the progress
 * bar, and runs a BackgroundWorker. The worker mirrors each file whose name fits one of two
 * underscore patterns into a sibling PNG with a renumbered field, then writes a placement file for
 * the copy. The fields inPath, file_num and bgWorker are set on the UI thread before the worker
 * starts, and the worker then reads or updates them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace WpfApp1
{
    public partial class MirrorImage : Window
    {
        private const string FolderName = "MirrorImage";

        /// <summary>
        /// Count of PNGs the worker has handled so far. It is passed to ReportProgress as the
        /// progress value, so it is a count and not a percentage.
        /// </summary>
        private int file_num;
        private BackgroundWorker bgWorker;
        private string inPath;

        public MirrorImage()
        {
            InitializeComponent();
            // The saved input path comes back from Util, and it is cleared when that folder no
            // longer exists, so the start button's empty check catches it.
            Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            if (!Directory.Exists(textBox1.Text))
            {
                textBox1.Text = string.Empty;
            }
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="input_dir"></param>
        /// <returns></returns>
        public string GetButton_Click(string input_dir)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            dialog.Description = "请选择文件夹";
            var filename = input_dir;
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = filename;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filename = dialog.SelectedPath;
            }
            return filename;
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            textBox1.Text = GetButton_Click(textBox1.Text);
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Windows_close(object sender, CancelEventArgs e)
        {
            Window window = new MainWindow();
            window.Left = Left + (this.Width - window.Width) / 2;
            window.Top = Top + (this.Height - window.Height) / 2;
            window.Show();
        }

        /// <summary>
        /// 点击按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("导入目录为空");
                return;
            }

            // The path is saved before the run, so it is restored on the next open even if the run
            // fails.
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            inPath = textBox1.Text;
            SetProcedureState(true);

            // This list only sizes the progress bar. DoWork_Handler lists the files again on the
            // worker thread.
            var files = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            progressBar.Maximum = files.Count();
            file_num = 0;

            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
            // A fresh worker is created for each click, so IsBusy is false at this point.
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 设置进度条状态
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar.Value = 0;
            LabelProgress.Content = "0%";
            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 进度条改变处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar.Value = args.ProgressPercentage;
            // Turns the file count into a percentage of Maximum. For example, 3 of 12 files gives
            // 3*100/12 = 25%.
            int percent = args.ProgressPercentage * 100 / (int)progressBar.Maximum;
            LabelProgress.Content = (percent.ToString() + "%");
        }

        /// <summary>
        /// 后台镜像处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            // Each file's name, without its extension, is split on "_" with empty parts dropped. A
            // name with fewer than four parts is only counted.
            var files = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            foreach (string inputImage in files)
            {
                string fileName = Path.GetFileNameWithoutExtension(inputImage);
                var dir = Path.GetDirectoryName(inputImage);

                var nameArr = fileName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                //sfx_28f61521db31b9006e76a17c0bea08a6_1_strongFlow.png
                var maxlen = 4;
                // 检查命名是否符合要求
                if (nameArr.Length >= maxlen)
                {
                    // For the "sfx" form, part 2 must be 1, 2 or 3. The copy keeps parts 0, 1 and
                    // 3 and writes 8 - num in slot 2, so 1→7, 2→6 and 3→5. Parts after index 3 are
                    // dropped from the new name. Copies named 5–7 are not picked up again because
                    // they fail the 1–3 test.
                    if (nameArr[0] == "sfx")
                    {
                        var num = 0;
                        if (int.TryParse(nameArr[2], out num))
                        {
                            if (num == 1 || num == 2 || num == 3)
                            {
                                var saveFile = Path.Combine(dir, string.Format("{0}_{1}_{2}_{3}.png", nameArr[0], nameArr[1], 8 - num, nameArr[3]));
                                if (File.Exists(saveFile))
                                {
                                    // An existing output is skipped with continue, which also
                                    // skips the counter increment below.
                                    continue;
                                }

                                // The bitmap is flipped horizontally and saved as PNG. Width is
                                // read before Dispose because the offset file needs it.
                                var bitmap = new System.Drawing.Bitmap(inputImage, false);
                                bitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                                bitmap.Save(saveFile, System.Drawing.Imaging.ImageFormat.Png);
                                this.ChangeOffsetTxt(inputImage, saveFile, bitmap.Width);
                                bitmap.Dispose();
                            }
                        }
                    }
                    else
                    {
                        var num = 0;
                        // Other names need at least six parts, with part 4 as the number. For
                        // example, a_b_c_d_2_e becomes a_b_c_d_6_e.
                        if (nameArr.Length >= 6 && int.TryParse(nameArr[4], out num))
                        {
                            if (num == 1 || num == 2 || num == 3)
                            {
                                var saveFile = Path.Combine(dir, string.Format("{0}_{1}_{2}_{3}_{4}_{5}.png", nameArr[0], nameArr[1], nameArr[2], nameArr[3], 8 - num, nameArr[5]));
                                if (File.Exists(saveFile))
                                {
                                    continue;
                                }

                                var bitmap = new System.Drawing.Bitmap(inputImage, false);
                                bitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                                bitmap.Save(saveFile, System.Drawing.Imaging.ImageFormat.Png);
                                this.ChangeOffsetTxt(inputImage, saveFile, bitmap.Width);
                                bitmap.Dispose();
                            }
                        }
                    }
                    
                }

                // Reached by every listed file that was not skipped, whether or not its name
                // matched.
                file_num++;
                bgWorker.ReportProgress(file_num);
            }
        }

        /// <summary>
        /// 修改文本内容
        /// </summary>
        private void ChangeOffsetTxt(string pngPath, string outPngPath, int width)
        {
            // Placement files live in a "Placements" folder beside the image and share the image's
            // base name with .txt. The folder is created if it is missing.
            var placementsDir = Path.Combine(Path.GetDirectoryName(pngPath), "Placements");
            Directory.CreateDirectory(placementsDir);
            var oldTextPath = Path.Combine(placementsDir, Path.GetFileNameWithoutExtension(pngPath) + ".txt");
            var newTextPath = Path.Combine(placementsDir, Path.GetFileNameWithoutExtension(outPngPath) + ".txt");

            var x = 0;
            var y = 0;
            if (File.Exists(oldTextPath))
            {
                // Lines are split on CRLF only, so a file with bare LF line endings reads as one
                // entry, fails the parse and yields 0,0.
                var txts = File.ReadAllText(oldTextPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var offsetX = 0;
                var offsetY = 0;
                if (txts.Length >= 2 && int.TryParse(txts[0], out offsetX) && int.TryParse(txts[1], out offsetY))
                {
                    // Mirrors the x offset around the image width while keeping y. For example,
                    // width 100 and offsetX 10 give x = -110.
                    x = -(width + offsetX);
                    y = offsetY;
                }
            }


            // FileMode.Create overwrites any earlier placement file for the copy. When the source
            // file is missing or invalid, the values 0 and 0 are written.
            using (FileStream newFile = new FileStream(newTextPath, FileMode.Create))
            {
                StreamWriter newSw = new StreamWriter(newFile);
                newSw.WriteLine(x);
                newSw.WriteLine(y);

                newSw.Flush();
                newSw.Close();
                newFile.Close();
            }
        }

        /// <summary>
        /// 运行成功处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            // Runs on the UI thread once DoWork ends. The start button comes back first, then any
            // exception thrown in DoWork_Handler is shown in place of the success message.
            SetProcedureState(false);
            bgWorker.CancelAsync();
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.Message, "消息");
                return;
            }
            MessageBox.Show("运行成功", "消息");
        }
    }
}
