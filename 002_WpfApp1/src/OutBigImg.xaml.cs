/*
 * Batch-upscales PNG and JPG images by running the realesrgan-ncnn-vulkan executable once per file
 * on a BackgroundWorker. The start button (a whole input folder) and a file drop both fill the
 * same shared fields: inPath, pOutPath, cacheDir, filesList and newScale. Both then start the same
 * worker, and DoWork_Handler reads those fields, so they must be set before RunWorkerAsync. Each
 * image is staged into a _cache folder under the output root, upscaled by the tool into a mirrored
 * output path, then resized by ChangePngSize to the requested multiple. Progress is reported per
 * file, and the completion handler deletes the cache and shows the start button again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Brushes = System.Windows.Media.Brushes;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using File = System.IO.File;
using IOPath = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace WpfApp1
{
    public partial class OutBigImg : Window
    {
        private const string FolderName = "OutBigImg";
        /// <summary>
        /// Requested final magnification. The tool is run with the realesrgan-x4plus model and
        /// ChangePngSize treats its output as 4x, so other values are reached by rescaling that
        /// output.
        /// </summary>
        private float newScale = 4;
        /// <summary>
        /// Root prefix that is swapped out of each source path to build its cache and output paths.
        /// </summary>
        private string inPath;
        private string outPath;
        /// <summary>
        /// Output root that mirrors the subfolders found under inPath.
        /// </summary>
        private string pOutPath;
        private string cacheDir;
        /// <summary>
        /// Images to process. It is either a lazy filter over the directory listing or the dropped
        /// list, and it is enumerated once by Count and again by the worker.
        /// </summary>
        IEnumerable<string> filesList;
        /// <summary>
        /// Count of finished files. It is passed as the ProgressPercentage value, not as a percent.
        /// </summary>
        private int file_num;
        System.ComponentModel.BackgroundWorker bgWorker;
        public OutBigImg()
        {
            InitializeComponent();
            Title += Util.GetWebsiteStr();
            // Restores the input and output folders that BtnCommandClicked last stored through
            // Util.SaveFolderPath.
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");
            AddToolTip();
        }
        private void AddToolTip()
        {

        }
        /// <summary>
        /// Shows a folder picker that starts at input_dir and returns the chosen path, or input_dir
        /// unchanged if the dialog is cancelled.
        /// </summary>
        public string GetButton_Click(string input_dir)
        {

            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            folderBrowserDialog.Description = "请选择文件夹";
            //是否显示对话框上的“新建文件夹”按钮
            //for winform  
            string dirPath = input_dir;
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.SelectedPath = dirPath;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                dirPath = folderBrowserDialog.SelectedPath;
            }
            return dirPath;
        }

        private void btnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            textBox1.Text = GetButton_Click(textBox1.Text);
        }

        private void btnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            textBox2.Text = GetButton_Click(textBox2.Text);
        }

        /// <summary>
        /// Closing this window opens a fresh MainWindow centred over it. For example, Left 100 and
        /// Width 800 with a 400-wide main window give Left 100 + (800 - 400) / 2 = 300.
        /// </summary>
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Windows.Window mainWindow = new MainWindow();
            mainWindow.Left = this.Left + (this.Width - mainWindow.Width) / 2;
            mainWindow.Top = this.Top + (this.Height - mainWindow.Height) / 2;
            mainWindow.Show();
        }

        /// <summary>
        /// Resets the progress display and hides the start button while a run is active, so the
        /// button cannot launch a second worker. Passing false shows the button again.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar.Value = 0;
            LabelProgress.Content = "0%";
            if (state == true)
            {
                btn_start.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Validates both folders and the scale, saves the folders, then starts a worker over every
        /// .png and .jpg file under the input folder. Subfolders are included and the extension
        /// match ignores case.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录不存在");
                return;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                MessageBox.Show("导出目录不存在");
                return;
            }
            // A failed parse is forced to 0, so the single check below rejects both unparsable
            // text and an explicit zero.
            if (float.TryParse(tbScale.Text, out newScale) == false)
            {
                newScale = 0;
            }

            if (newScale == 0)
            {
                MessageBox.Show("倍数填写错误");
                return;
            }
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);

            inPath = textBox1.Text;
            outPath = textBox2.Text;
            SetProcedureState(true);

            // Output goes into a subfolder named after the input folder. For example, input
            // D:\imgs\set1 and output E:\out give E:\out\set1, with the cache in
            // E:\out\set1\_cache.
            pOutPath = IOPath.Combine(outPath, IOPath.GetFileName(inPath));
            Util.CreateDir(pOutPath);
            cacheDir = Path.Combine(pOutPath, "_cache");
            Util.CreateDir(cacheDir);
            filesList = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".jpg"));

            // The bar's maximum is the file count, which matches the file_num values the worker
            // reports.
            this.progressBar.Maximum = filesList.Count();
            file_num = 0;
            bgWorker = new System.ComponentModel.BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DoWork_Handler);
            bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RunWorkerCompleted_Handler);
            if (bgWorker.IsBusy != true)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Converts the file count back to a percent for the label: 3 of 12 files gives 3*100/12 =
        /// 25%. With no files the worker never reports, so this division is not reached.
        /// </summary>
        void ProgressChanged_Handler(object sender, System.ComponentModel.ProgressChangedEventArgs args)
        {
            progressBar.Value = args.ProgressPercentage;
            int i = args.ProgressPercentage * 100 / (int)this.progressBar.Maximum;
            LabelProgress.Content = i.ToString() + "%";
        }

        void DoWork_Handler(object sender, System.ComponentModel.DoWorkEventArgs args)
        {
            // The tool is located relative to the process's current directory, not the
            // executable's folder.
            string StartupPath = Environment.CurrentDirectory;
            string useExe = IOPath.Combine(StartupPath, @"tools\realesrgan", "realesrgan-ncnn-vulkan.exe");
            CancellationTokenSource cts = new CancellationTokenSource();

            // MaxDegreeOfParallelism = 1 makes the loop run one file at a time, so the file_num
            // increments and ReportProgress calls never overlap.
            Parallel.ForEach(filesList, new ParallelOptions { MaxDegreeOfParallelism = 1, CancellationToken = cts.Token }, (pngPath, state) =>
            {
                // Maps the source path into the cache tree by swapping the inPath prefix. For
                // example, D:\imgs\set1\a\x.png becomes <cacheDir>\a\x.png, and CheckDir then
                // prepares its folder.
                string cacheDirName = pngPath.Replace(inPath, cacheDir);
                Util.CheckDir(IOPath.GetDirectoryName(cacheDirName));

                // PNGs are staged through ImageLibraries.WipeBlackImageBlack, which writes to the
                // cache path. JPGs are copied as they are, overwriting any earlier copy.
                if (Path.GetExtension(pngPath).ToLower() == ".png")
                {
                    ImageLibraries.WipeBlackImageBlack(pngPath, cacheDirName);
                }
                else
                {
                    File.Copy(pngPath, cacheDirName, true);
                }


                // If nothing reached the cache, the file is skipped without running the tool or
                // advancing the counter.
                if (File.Exists(cacheDirName) == false)
                {
                    return;
                }
                string bigPngPath = pngPath.Replace(inPath, pOutPath);
                Util.CheckDir(IOPath.GetDirectoryName(bigPngPath));

                // Copies are passed to Util.setBlank by ref, so the strings used in the process
                // arguments can change without altering cacheDirName or bigPngPath.
                string argP1 = cacheDirName;
                string argP2 = bigPngPath;
                Util.setBlank(ref argP1);
                Util.setBlank(ref argP2);
                string processArgs = $"-i {argP1} -o {argP2} -n realesrgan-x4plus";
                // Output is redirected and read to the end, so this iteration blocks until the
                // tool finishes, before the result is resized.
                System.Diagnostics.Process p = new Process() { StartInfo = { FileName = useExe, Arguments = processArgs, CreateNoWindow = true, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true } };
                p.Start();
                string errString = p.StandardError.ReadToEnd();
                Console.WriteLine("errString" + errString);
                string strOuput = p.StandardOutput.ReadToEnd();
                Console.WriteLine("strOuput:" + strOuput);
                p.WaitForExit();
                p.Close();
                ChangePngSize(bigPngPath);
                file_num += 1;
                bgWorker.ReportProgress(file_num);
            });
        }

        /// <summary>
        /// Runs after all files are done or after an exception. In both cases the cache is removed
        /// first; on error the innermost exception's message is shown.
        /// </summary>
        void RunWorkerCompleted_Handler(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "消息");
                return;
            }
            MessageBox.Show("运行成功", "消息");
        }
        private static bool IsTrue()
        {
            return true;
        }
        /// <summary>
        /// Returns the deepest directory that every path lies under, or null when there is none.
        /// For example, with C:\a\b\1.png and C:\a\c\2.png it starts at C:\a\b, which fails for the
        /// second file, then C:\a succeeds. At a drive root, TrimEnd turns C:\ into C:, so the test
        /// is still against C:\. Files on different drives climb past the root, where
        /// GetDirectoryName returns null.
        /// </summary>
        private static string CommonDir(List<string> paths)
        {
            string dir = Path.GetDirectoryName(paths.First());
            while (dir != null)
            {
                string prefix = dir.TrimEnd(Path.DirectorySeparatorChar);
                // Appending the separator stops a prefix like C:\a from matching C:\ab\x.png.
                if (paths.All(p => p.StartsWith(prefix + Path.DirectorySeparatorChar, StringComparison.Ordinal)))
                {
                    return prefix;
                }
                dir = Path.GetDirectoryName(dir);
            }
            return null;
        }
        /// <summary>
        /// Rescales the tool output by newScale/4. For example, newScale 2 turns a 1024x1024 result
        /// into 512x512, and a scale of exactly 4 leaves the file untouched.
        /// </summary>
        private void ChangePngSize(string outPng)
        {
            if (newScale == 4)
            {
                return;
            }
            float scale = newScale / 4;
            // The source is disposed before saving because Image.FromFile keeps the file locked,
            // and the thumbnail is written back over the same path.
            Image image = Image.FromFile(outPng);
            int w = (int)(scale * image.Width);
            int h = (int)(scale * image.Height);
            // Results whose scaled width or height truncates to 0 are left at their current size.
            if (w == 0 || h == 0)
            {
                return;
            }
            // IsTrue only fills the abort-callback parameter that GetThumbnailImage requires.
            Image thumb = image.GetThumbnailImage(w, h, () => IsTrue(), IntPtr.Zero);
            image.Dispose();
            image = null;
            // The save format follows the output extension, so .jpg files stay JPEG.
            if (Path.GetExtension(outPng).ToLower() == ".png")
            {
                thumb.Save(outPng, ImageFormat.Png);
            }
            else
            {
                thumb.Save(outPng, ImageFormat.Jpeg);
            }

            thumb.Dispose();
        }

        /// <summary>
        /// Dropping a folder only fills the input box. Dropping .png or .jpg files processes just
        /// those files, straight into the output folder.
        /// </summary>
        private void DropPngEvent(object sender, System.Windows.DragEventArgs e)
        {
            bool pngb = false;
            List<string> pngLS = new List<string>();
            foreach (var fileItem in (e.Data.GetData(DataFormats.FileDrop) as Array) ?? new string[0])
            {
                string fileName = fileItem.ToString();
                // A folder anywhere in the drop wins: it sets the input box and ends the handler,
                // even if image files were listed before it.
                if (Directory.Exists(fileName))
                {
                    textBox1.Text = fileName;
                    return;
                }

                string ext = Path.GetExtension(fileName).ToLower();
                if (ext == ".png" || ext == ".jpg")
                {
                    pngb = true;
                    pngLS.Add(fileName);
                }
            }

            if (pngb == false)
            {
                return;
            }
            if (pngLS.Count == 0)
            {
                return;
            }
            // Drops that arrive while a job is running are ignored.
            if (bgWorker != null && bgWorker.IsBusy)
            {
                return;
            }

            if (!Directory.Exists(textBox2.Text))
            {
                MessageBox.Show("导出目录不存在");
                return;
            }
            // TryParse sets newScale to 0 on failure, so unparsable text is caught by the zero
            // check.
            float.TryParse(tbScale.Text, out newScale);
            if (newScale == 0)
            {
                MessageBox.Show("倍数填写错误");
                return;
            }

            outPath = textBox2.Text;
            // Output paths are mirrored relative to the deepest folder shared by all dropped
            // files.
            inPath = CommonDir(pngLS);
            if (inPath == null)
            {
                MessageBox.Show("拖入的文件须在同一磁盘");
                return;
            }
            SetProcedureState(true);

            // Unlike the button path, no subfolder named after the input is added, so mirrored
            // paths go straight under the output folder.
            pOutPath = outPath;

            Util.CheckDir(pOutPath);
            cacheDir = Path.Combine(pOutPath, "_cache");
            Util.CreateDir(cacheDir);

            // The dropped list itself is processed, so only those files run even though inPath is
            // only their shared ancestor.
            filesList = pngLS;

            this.progressBar.Maximum = filesList.Count();
            file_num = 0;
            bgWorker = new System.ComponentModel.BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DoWork_Handler);
            bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RunWorkerCompleted_Handler);
            if (bgWorker.IsBusy != true)
            {
                bgWorker.RunWorkerAsync();
            }
        }
    }
}
