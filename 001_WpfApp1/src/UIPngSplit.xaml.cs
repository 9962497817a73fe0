/*
 * Runs an external split tool on every .plist file under a chosen folder that has a .png of the
 * same name beside it, showing progress and then a summary. BtnCommandClicked saves the folder,
 * counts the .plist files to size the progress bar and starts a BackgroundWorker. DoWork_Handler
 * runs tools\CallPython.exe for up to ten files at once and scans each child's output for
 * unreadable-image reports. The parallel bodies gather notes in ReceiveMes and the ids of running
 * children in startedIds, both under locks. RunWorkerCompleted_Handler kills tracked children
 * still running, then shows the error, the collected notes or success.
 */
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace WpfApp1
{
    /// <summary>
    /// UIPngSplit.xaml 的交互逻辑
    /// </summary>
    public partial class UIPngSplit : Window
    {
        
        const string FolderName = "UIPngSplit";
        /// <summary>
        /// Notes about files that could not be split, appended by parallel worker bodies under
        /// receiveMesLock and reset at each start.
        /// </summary>
        public String ReceiveMes;

        /// <summary>
        /// Static, so it is shared by every instance of this window. Cancelling it makes
        /// Parallel.ForEach throw OperationCanceledException, which reaches the completion handler
        /// as args.Error.
        /// </summary>
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private readonly object receiveMesLock = new object();
        /// <summary>
        /// Ids of helper processes started by this window and not yet seen to exit.
        /// </summary>
        private readonly HashSet<int> startedIds = new HashSet<int>();

        /// <summary>
        /// Message of an exception that ended the worker. It is shown instead of the per-file
        /// summary.
        /// </summary>
        private string errorStr;
        /// <summary>
        /// The path and the checkbox state are copied on the UI thread in BtnCommandClicked,
        /// because the worker thread must not read WPF controls.
        /// </summary>
        private string inPath;
        private bool? isCbOffset;

        public UIPngSplit()
        {
            InitializeComponent();

            this.LabelProgress.Visibility = System.Windows.Visibility.Hidden;
            this.Title += Util.GetWebsiteStr();
            this.textBox1.Text = Util.GetFolderPath(FolderName, "input");
        }

        

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
                // ShowNewFolderButton为true表示用户可以建立一个新的文件夹，false表示用户不能建立新的文件夹。
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// true hides the start button, so no second run can begin until the completion handler
        /// calls this with false. false also resets the bar.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            if (state)
            {
                this.btn_start.Visibility = System.Windows.Visibility.Hidden;
                this.LabelProgress.Visibility = System.Windows.Visibility.Visible;
                this.LabelProgress.Content = "0%";
            }
            else
            {
                this.btn_start.Visibility = System.Windows.Visibility.Visible;
                this.LabelProgress.Visibility = System.Windows.Visibility.Hidden;
                progressBar1.Value = 0;
            }
        }

        private void Windows_close(object sender, EventArgs e)
        {
            if (Util.mainScene != null) {
                Util.mainScene.Show();
            }
        }

        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }

        /// <summary>
        /// Enumerating the .plist files before the worker starts turns a missing or unreadable
        /// folder into a message box and restores the UI. Only the count is used here;
        /// DoWork_Handler enumerates again.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (this.textBox1.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("请选择文件！");
                return;
            }

            SetProcedureState(true);

            errorStr = string.Empty;

            ReceiveMes = string.Empty;

            SaveVersions();
            inPath = this.textBox1.Text;
            this.isCbOffset = this.cbOffset.IsChecked;
            int len;
            try
            {
                // EndsWith with no comparison argument is case-sensitive, so names ending in
                // ".PLIST" are not picked up.
                var pngList = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".plist"));
                len = pngList.Count();
            }
            catch (Exception ex)
            {
                SetProcedureState(false);
                System.Windows.MessageBox.Show(ex.Message, "错误");
                return;
            }
            // With zero files no progress is ever reported, so ProgressChanged_Handler never
            // divides by this maximum.
            progressBar1.Maximum = len;
            // A new worker per run keeps handlers from an earlier run from being attached twice.
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
            if (!bgWorker.IsBusy)
                // Start the asynchronous operation.
                bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// ProgressPercentage carries the count of finished files, not a percentage. For example, 3
        /// of 12 gives 3 × 100 / 12 = 25%.
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar1.Value = (double)args.ProgressPercentage;
            int percent = args.ProgressPercentage * 100 / (int)this.progressBar1.Maximum;
            this.LabelProgress.Content = percent.ToString() + "%";

        }

       

        private string GetPythonArgs(string file, bool? _isCbOffset)
        {
            Util.setBlank(ref file);

            string offset = _isCbOffset == true ? "1" : "0";

            var cmdStr = "function&&" + "PngSplit" + "&&" + file + "&&" + offset;
            return cmdStr;
        }


        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            var root_path = Environment.CurrentDirectory;
            CancellationToken token = cts.Token;
            // Re-enumerated on the worker thread, so files added or removed since the click change
            // how many progress reports arrive against the bar's maximum.
            var pngList = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".plist"));
            int file_num = 0;
            Parallel.ForEach(pngList, new ParallelOptions { MaxDegreeOfParallelism = 10, CancellationToken = token },
                    (file2, state) =>
                    {
                        // CancellationPending is set by CancelAsync. state.Stop keeps new
                        // iterations from starting, while ones already running finish.
                        if (worker.CancellationPending) // 是否已经取消
                        {
                            args.Cancel = true;
                            state.Stop();
                            return;
                        }
                        var filename = Path.GetFileNameWithoutExtension(file2);
                        var oldFileName = Path.Combine(Path.GetDirectoryName(file2), filename);
                        var orginPng = oldFileName + ".png";
                        // A .plist without a matching .png is not processed; the expected .png
                        // path is recorded as missing instead.
                        if(File.Exists(orginPng))
                        {
                            var cmdStr = GetPythonArgs(oldFileName, isCbOffset);
                            var PythonExePath = Path.Combine(root_path, "tools", "CallPython.exe");
                            // 生成子进程所需的所有条件。

                            System.Diagnostics.Process m_Process = new System.Diagnostics.Process();//创建进程对象  
                            m_Process.StartInfo.FileName = Path.Combine(root_path, "tools", "CallPython.exe");// 文件名  
                            m_Process.StartInfo.Arguments = cmdStr;// 参数  
                            m_Process.StartInfo.CreateNoWindow = true;// 不创建新窗口  
                            // UseShellExecute must be false for standard output to be redirected.
                            m_Process.StartInfo.UseShellExecute = false;
                            m_Process.StartInfo.RedirectStandardOutput = true;
                            m_Process.Start();
                            // The id is recorded right after Start, so the completion handler can
                            // find this child if it is still running.
                            lock (startedIds)
                            {
                                startedIds.Add(m_Process.Id);
                            }
                            // Reading all output before WaitForExit keeps the child from blocking
                            // on a full output pipe while this thread waits.
                            var aa = m_Process.StandardOutput.ReadToEnd();//获取cmd窗口的输出信息  
                            Console.WriteLine("strOuput:" + aa);

                            // Only the text after the last occurrence of the marker is kept in the
                            // note.
                            if (aa.Contains("无法读取图片"))
                            {
                                var aa2 = aa.Split(new string[] { "无法读取图片" }, StringSplitOptions.RemoveEmptyEntries);
                                lock (receiveMesLock)
                                {
                                    this.ReceiveMes += "png已加密或损坏 " + aa2.Last();
                                }
                            }
                            m_Process.WaitForExit();//等待程序执行完退出进程  
                            // Once the child has exited it is no longer tracked for killing.
                            lock (startedIds)
                            {
                                startedIds.Remove(m_Process.Id);
                            }
                            m_Process.Close();
                        } else
                        {
                            lock (receiveMesLock)
                            {
                                this.ReceiveMes += "缺少png " + orginPng;
                            }
                        }
                        
                        // Both branches count a file as finished. Interlocked gives each one a
                        // distinct count, which ReportProgress hands to ProgressChanged_Handler on
                        // the UI thread.
                        int prog = Interlocked.Increment(ref file_num);
                        worker.ReportProgress(prog);
                    });
        }

        /// <summary>
        /// args.Error holds any exception thrown out of DoWork_Handler. When set, it is shown and
        /// the per-file summary is skipped.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                errorStr = args.Error.Message;
            }
            bgWorker.CancelAsync();
            //结束进程

            Process[] myproc = Process.GetProcesses();
            // Kills running processes named cmd or CallPython that this window started.
            for (int i = 0; i <= (myproc.Length - 1); i++)
            {
                bool started;
                lock (startedIds)
                {
                    started = startedIds.Contains(myproc[i].Id);
                }
                if (!started)
                {
                    continue;
                }
                try
                {
                    if (myproc[i].ProcessName == "cmd")
                    {
                        myproc[i].Kill();
                    }
                    if (myproc[i].ProcessName == "CallPython")
                    {
                        myproc[i].Kill();
                    }
                }
                catch (Exception)
                {
                }
            }
            lock (startedIds)
            {
                startedIds.Clear();
            }

            if (!string.IsNullOrEmpty(errorStr))
            {
                System.Windows.MessageBox.Show(errorStr, "错误");
                return;
            }
            if (string.IsNullOrEmpty(this.ReceiveMes))
            {
                System.Windows.MessageBox.Show("运行成功", "消息");
            }
            else
            {
                System.Windows.MessageBox.Show("部分图片无法读取\n" + this.ReceiveMes, "消息");
            }
        }

    }

    
}
