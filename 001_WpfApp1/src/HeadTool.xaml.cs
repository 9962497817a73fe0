/*
 * Resizes every PNG at the top level of a chosen input folder to a typed width and height, writes
 * the results into a subfolder of the output folder, and then recompresses each output PNG in
 * place with an external quantizer. The command button handler checks the folders and sizes,
 * stores the paths and sizes in fields, and starts tjWorker. The worker resizes files in parallel,
 * reports a running count, and then runs the compression pass on the same background thread. The
 * worker's events update the progress bar, re-enable the button and show a fading message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System.Windows;
using WpfApp1;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Controls;
using Size = System.Drawing.Size;
using Path = System.IO.Path;

namespace WpfApp1
{
    public partial class HeadTool : Window
    {
        /// <summary>
        /// Key under which Util saves and restores both remembered folder paths.
        /// </summary>
        private const string FolderName = "HeadTool";
        /// <summary>
        /// inPath and outPath are set by the button handler before the worker starts and are read
        /// from worker threads, so they must stay fixed during a run.
        /// </summary>
        string inPath;
        string outPath;
        /// <summary>
        /// Static, so every window instance shares it; its token goes into both parallel loops, and
        /// cancelling it would stop new files from being scheduled.
        /// </summary>
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();
        private CancellationToken token = cts.Token;
        BackgroundWorker bgWorker = new BackgroundWorker();
        /// <summary>
        /// This instance is replaced in the constructor by one with its handlers attached.
        /// </summary>
        BackgroundWorker tjWorker = new BackgroundWorker();
        /// <summary>
        /// Counts down two seconds after ShowMessageLable and then triggers the fade-out.
        /// </summary>
        System.Windows.Forms.Timer _timerGetTime2;//计时器

        /// <summary>
        /// Filled by TryParse in the button handler and read by the worker as the thumbnail size in
        /// pixels.
        /// </summary>
        int relWidth = 0, relHeight = 0;
        public HeadTool()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");

            _timerGetTime2 = new System.Windows.Forms.Timer();
            _timerGetTime2.Tick += new EventHandler(HandleTime2);
            _timerGetTime2.Interval = 2000;//时间单位是毫秒

            tjWorker = new BackgroundWorker();
            // Progress and completion handlers run on the UI thread, so they can touch controls
            // directly.
            tjWorker.WorkerReportsProgress = true;
            tjWorker.WorkerSupportsCancellation = true;
            tjWorker.DoWork += new DoWorkEventHandler(TjWork_Handler);
            tjWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunTjCompleted_Handler);
            tjWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
        }

        /// <summary>
        /// 点击X关闭消息
        /// </summary>
        private void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (tjWorker.IsBusy)
            {
                // CancelAsync only sets CancellationPending, and TjWork_Handler checks that flag
                // once before any file starts.
                tjWorker.CancelAsync();
            }
            if (Util.mainScene != null)
            {
                // Shows Util.mainScene again when one is set, so closing this tool returns to it.
                Util.mainScene.Show();
            }
        }

        /// <summary>
        /// input框改变时触发本地存储
        /// </summary>
        private void input_text_change(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }

        /// <summary>
        /// output框改变时触发本地存储
        /// </summary>
        private void input_text_change2(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }


        /// <summary>
        /// 点击获取目录按钮后触发
        /// </summary>
        public string GetButton_Click(string input_dir)
        {
            // Returns the selected path, or input_dir unchanged when the dialog is cancelled, so
            // callers can assign the result straight back.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            var source = System.Windows.PresentationSource.FromVisual((System.Windows.Media.Visual)this);
            dialog.Description = "请选择文件夹";
            string iptDir = input_dir;
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = iptDir;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                iptDir = dialog.SelectedPath;
            }
            return iptDir;
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        private void btnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            textBox1.Text = GetButton_Click(textBox1.Text);
        }

        /// <summary>
        /// 输出文件夹
        /// </summary>
        private void btnOutFileClicked(object sender, RoutedEventArgs e)
        {
            textBox2.Text = GetButton_Click(textBox2.Text);
        }

        /// <summary>
        /// 弹幕显示结束，方便再次弹窗
        /// </summary>
        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            // Hiding the panel after the fade lets ShowMessageLable start again from a known
            // state.
            mesShow.Visibility = System.Windows.Visibility.Hidden;
        }

        public void HandleTime2(object myObject, EventArgs myEventArgs)
        {
            // Stopping first makes the timer fire only once per message; the fade then runs from 1
            // to 0 over 0.3 s.
            _timerGetTime2.Stop();
            var ToHiders = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            ToHiders.Completed += new EventHandler(AnimationHeightCompleted);
            mesShow.BeginAnimation(OpacityProperty, ToHiders);
        }


        private void ShowMessageLable(string str)
        {
            MessageLable.Content = str;
            // Fades in from 0 to 1; Stop then Start restarts the 2000 ms countdown, so a second
            // message shown early still stays two full seconds.
            mesShow.Opacity = 0;
            mesShow.Visibility = System.Windows.Visibility.Visible;
            var ToHeight = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            mesShow.BeginAnimation(OpacityProperty, ToHeight);
            _timerGetTime2.Stop();
            _timerGetTime2.Start();
        }

        public void SetProcedureState(bool state)
        {
            // Both states reset the bar and label; true disables the command button for a run, and
            // false re-enables it.
            progressBar.Value = 0;
            LabelProgress.Content = "0%";
            if (state)
            {
                btn_command.IsEnabled = false;
            }
            else
            {
                btn_command.IsEnabled = true;
            }
        }

        /// <summary>
        /// 点击压缩按钮后触发的函数
        /// </summary>
        private void btnCommandClicked(object sender, RoutedEventArgs e)
        {
            // Only the output text must be non-empty, because the output folder is created below;
            // the input folder must already exist.
            if (textBox2.Text.Length == 0 || !Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("请选择文件夹！", "提示");
                return;
            }

            // Both sizes must parse as integers, for example 64 and 48.
            if (!Int32.TryParse(TBwidth.Text, out relWidth) || !Int32.TryParse(TBheight.Text, out relHeight))
            {
                MessageBox.Show("宽高输入错误", "错误");
                return;
            }

            inPath = textBox1.Text;
            // With width 64 and height 48, the subfolder name ends in _64X48.
            outPath = Path.Combine(textBox2.Text, "怪物头像_"+TBwidth.Text+"X"+TBheight.Text);

            Util.CreateDir(outPath);
            SetProcedureState(true);

            // Matches files whose name ends in .png in any letter case; the count becomes the bar
            // maximum, because progress reports carry file counts.
            IEnumerable<String> png_list = Directory.GetFiles(inPath, "*.*", SearchOption.TopDirectoryOnly)
                .Where(s => s.ToLower().EndsWith(".png"));
            progressBar.Maximum = png_list.Count();

            // If a run is still active, the worker is not restarted.
            if (!tjWorker.IsBusy)
            {
                tjWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 进度条变化的时候触发
        /// </summary>
        private void ProgressChanged_Handler(Object sender, ProgressChangedEventArgs args)
        {
            // ProgressPercentage holds the number of finished files, for example 3 of 8 gives
            // 3*100/8 = 37.5, rounded to two decimals and capped at 100.
            progressBar.Value = args.ProgressPercentage;
            var value = args.ProgressPercentage * 100 / progressBar.Maximum;
            value = Math.Round(value, 2);
            value = value > 100 ? 100 : value;
            LabelProgress.Content = value.ToString() + "%";
        }

        private void TjWork_Handler(Object sender, DoWorkEventArgs args)
        {

            if (tjWorker.CancellationPending)
            {
                args.Cancel = true;
                return;
            }
            // Up to ten loop bodies update this at once, hence Interlocked below.
            int doneNum = 0;

            Parallel.ForEach(Directory.GetFiles(inPath, "*.*", SearchOption.TopDirectoryOnly)
                        .Where(s => s.ToLower().EndsWith(".png")), new ParallelOptions { MaxDegreeOfParallelism = 10, CancellationToken = token },
                        (pngPath, state) =>
            {
                // Splitting on inPath strips the input folder prefix, so "C:\in\a.png" with inPath
                // "C:\in" yields "\a.png".
                string[] t = pngPath.Split(new string[] { inPath }, StringSplitOptions.RemoveEmptyEntries);

                if (t[0] == string.Empty)
                {
                    return;
                }
                // Trimming the leading separator keeps Path.Combine from treating the piece as
                // rooted and dropping outPath, giving outPath\a.png.
                String toPath = Path.Combine(outPath, t[0].TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

                //生成缩略图
                System.Drawing.Image img = System.Drawing.Image.FromFile(pngPath);
                // Scales to exactly relWidth by relHeight without keeping the aspect ratio; IsTrue
                // only fills the required abort delegate.
                System.Drawing.Bitmap img1 = (System.Drawing.Bitmap)img.GetThumbnailImage(relWidth, relHeight, new System.Drawing.Image.GetThumbnailImageAbort(IsTrue), IntPtr.Zero);
                //存放地址
                img1.Save(toPath);
                // Image.FromFile keeps the source file locked until the image is disposed.
                img.Dispose();
                // Increment returns the new total, so each report is the count finished so far.
                tjWorker.ReportProgress(Interlocked.Increment(ref doneNum));

                return;
            });

            // Runs only after every resize has finished, and on the worker thread, so the
            // completion handler follows both passes.
            RunPngToCompress(outPath);
        }

        /// <summary>
        /// 结束时触发
        /// </summary>
        private void RunTjCompleted_Handler(Object sender, RunWorkerCompletedEventArgs args)
        {
            // The button is re-enabled even on error; GetBaseException unwraps exceptions such as
            // the aggregate from Parallel.ForEach to the innermost one.
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            ShowMessageLable("修改完成");
        }

        /// <summary>
        /// Abort callback for GetThumbnailImage; it returns a fixed value.
        /// </summary>
        private static bool IsTrue()
        {
            return true;
        }

        private void RunPngToCompress(string outPath)
        {
            //程序本身路径
            string root_path = Environment.CurrentDirectory;

            CancellationToken token = cts.Token;

            // The same quoted path is passed as input and --output target, so each file is
            // overwritten in place; --force allows that.
            string paramsStr = "--force --speed=1 --output ";
            //并行循环
            Parallel.ForEach(Directory.GetFiles(outPath, "*.*", SearchOption.TopDirectoryOnly)
                .Where(s => s.ToLower().EndsWith(".png")), new ParallelOptions { MaxDegreeOfParallelism = 10, CancellationToken = token },
                                        (file, state) =>
                                        {
                                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                                            p.StartInfo.FileName = Path.Combine(root_path, "tools", "pngquant.exe");
                                            p.StartInfo.Arguments = paramsStr + "\"" + file + "\" \"" + file + "\"";

                                            p.StartInfo.CreateNoWindow = true;
                                            p.StartInfo.UseShellExecute = false;
                                            p.StartInfo.RedirectStandardInput = true;
                                            p.StartInfo.RedirectStandardOutput = true;
                                            // Redirecting the streams requires UseShellExecute to
                                            // be false.
                                            p.StartInfo.RedirectStandardError = true;

                                            p.Start();
                                            // Both outputs are drained, so a full pipe cannot
                                            // block the quantizer.
                                            p.BeginOutputReadLine();
                                            p.BeginErrorReadLine();
                                            // Blocking each loop body until the tool exits keeps
                                            // at most ten quantizer processes running at once.
                                            p.WaitForExit();
                                            p.Close();
                                        });
        }

    }
}
