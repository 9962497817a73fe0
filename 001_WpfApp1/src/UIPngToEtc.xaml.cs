/*
 * Converts a folder of png images in one of three ways, each started by its own button and writing
 * under an output folder named after the input folder. The first two buttons list every png at any
 * depth, then run a BackgroundWorker that starts external tools from the tools folder of the
 * current directory, at most 10 at a time. Button one runs EtcTool.exe into a temporary outCaChe
 * tree and then CallPython.exe from there into the output; button two runs pngquant.exe straight
 * into the output. Started tools are tracked in runningTools so the completion handlers can kill
 * leftovers before reporting errors or success. Button three copies the input tree and encrypts
 * the copies with XXTEA behind a marker, on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace WpfApp1
{
    /// <summary>
    /// UIPngToEtc.xaml 的交互逻辑
    /// </summary>
    public partial class UIPngToEtc : Window
    {
        BackgroundWorker bgWorker = new BackgroundWorker();
        private const string FolderName = "UIPngToEtc";
        private string inPath;
        private string outName;
        private string outPath;
        private string outPath2;
        public string ReceiveMes;
        // 创建一个CancellationTokenSource对象
        private static readonly System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Filled on the UI thread by the first two start buttons before their worker starts;
        /// DoWork_Handler and DoWork_Handler2 only read it.
        /// </summary>
        private List<string> filelist = new List<string>();
        /// <summary>
        /// Set from tool standard error output; a non-empty value after a run switches the
        /// completion message from success to an error report.
        /// </summary>
        private string errorStr;
        /// <summary>
        /// Keyed by OS process id; a tool is added right after it starts and removed after it
        /// exits, so whatever remains when a run completes is still running and gets killed.
        /// </summary>
        private readonly ConcurrentDictionary<int, Process> runningTools = new ConcurrentDictionary<int, Process>();

        /// <summary>
        /// Both text boxes are pre-filled with the folders stored under this tool's FolderName with
        /// the "input" and "output" keys, the same pairs SaveVersions writes.
        /// </summary>
        public UIPngToEtc()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");
        }
        /// <summary>
        /// Opens a new MainWindow; this window is only hidden, not closed, so no closing event is
        /// raised for it.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e)
        {
            MainWindow main = new MainWindow();
            main.Show();
            this.Hide();
        }

        //Input
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = @"请选择文件夹", ShowNewFolderButton = true
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = folderBrowserDialog.SelectedPath;
            }

        }
        //Output
        private void BtnOutFileClicked(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = @"请选择文件夹", ShowNewFolderButton = true
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = folderBrowserDialog.SelectedPath;
            }

        }

        /// <summary>
        /// Hides all three start buttons while a worker runs and shows them again at completion;
        /// the bar and label are reset to zero both times.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            // 初始化进度条、标签、按钮显示等
            progressBar1.Value = 0;
            LabelProgress.Content = "0%";
            // 运行一个工作的线程

            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
                btn_start2.Visibility = Visibility.Hidden;
                btn_start3.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
                btn_start2.Visibility = Visibility.Visible;
                btn_start3.Visibility = Visibility.Visible;
            }
        }

        //关闭窗口
        private void Windows_close(object sender, CancelEventArgs e)
        {
            // Centres the new MainWindow over this one: with this window at Left 100 and Width 800
            // and a MainWindow 400 wide, Left becomes 100 + (800 − 400) / 2 = 300.
            Window MainWindows = new MainWindow();
            MainWindows.Left = this.Left+((this.Width-MainWindows.Width)/2);
            MainWindows.Top = this.Top + ((this.Height - MainWindows.Height) / 2);
            MainWindows.Show();
        }

        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }

        /// <summary>
        /// Starts the two-pass run; errorStr and errorPngName are cleared first so messages from an
        /// earlier run are not reported again.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！");
                return;
            }

            SetProcedureState(true);
            errorStr = "";
            errorPngName = "";
            SaveVersions();
            inPath = textBox1.Text;
            outName = Path.GetFileNameWithoutExtension(textBox1.Text);
            outPath = Path.Combine(textBox2.Text, outName);
            outPath2 = Path.Combine(outPath, "outCaChe");
            Util.CreateDir(outPath);
            Util.CreateDir(outPath2);
            Util.CreateAllDir(inPath, outPath);


            string[] directories = Directory.GetDirectories(inPath);
            // Every png under the input folder at any depth, matched case-insensitively, is listed
            // up front so the count is known before the worker starts.
            var files = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            filelist = new List<string>();
            int fileCount = 0;  
            foreach (var file in files)
            {
                fileCount++;
                filelist.Add(file);
            }
            // Both passes of DoWork_Handler report into one shared counter, so the bar is sized
            // for two reports per png.
            progressBar1.Maximum = fileCount*2;
            // 工作的线程
            bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            bgWorker.DoWork += DoWork_Handler;
            bgWorker.ProgressChanged += ProgressChanged_Handler;
            bgWorker.RunWorkerCompleted += RunWorkerCompleted_Handler;
            if (bgWorker.IsBusy != true)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            this.progressBar1.Value = args.ProgressPercentage;
            // Maximum is a double, so this divides in floating point: with 4 pngs (Maximum 8) and
            // 3 reports, 300 / 8 = 37.5 is shown as 37.5%.
            double v = ((args.ProgressPercentage) * 100) / progressBar1.Maximum;
            v = Math.Round(v, 2);
            this.LabelProgress.Content = v.ToString() + "%";

        }

        /// <summary>
        /// One "&amp;&amp;"-separated argument, "function&amp;&amp;PngGzip&amp;&amp;&lt;src&gt;&amp;&amp;&lt;dest&gt;",
        /// built from both paths after Util.setBlank has been applied to them.
        /// </summary>
        private string GetPythonArgs(string file, string  relOutPath)
        {
            Util.setBlank(ref file);
            Util.setBlank(ref relOutPath);
            string constfunction = "PngGzip";
            string pyArgs = "function" + "&&" + constfunction + "&&" + file + "&&" + relOutPath;
            return pyArgs;
        }

        public string errorPngName;
        /// <summary>
        /// Pass one runs EtcTool.exe for each png into the cache tree under outPath2; pass two
        /// lists the pngs found in that cache and hands each to CallPython.exe, writing into the
        /// matching place under outPath. Pass two starts only after all pass-one items are done,
        /// since Parallel.ForEach returns only when every iteration has finished.
        /// </summary>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            string path = Environment.CurrentDirectory;
            var ct = cts.Token;
            int file_num = 0;   //reportProgress中报告进度是已经完成的进度数量，必须这样来报告
                                //执行ETC图压缩
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = 10 ,
                CancellationToken = ct // 将CancellationToken对象传入ParallelOptions
            };
            string paramsStr = " -format RGBA8 -errormetric rgba -j 10 -effort 0 -output ";
            var task1 = System.Threading.Tasks.Parallel.ForEach(filelist, options, (file, state) =>  //多线程进行图片压缩，提高效率
            {
                var strs = file.Split(new string[] { inPath }, StringSplitOptions.RemoveEmptyEntries);
                if (strs[0] == string.Empty)
                    return;
                var relOutPath = outPath2 + strs[0];
                // When cancellation was requested on the worker, the run is marked cancelled and
                // state.Stop keeps further items from starting; items already running still
                // finish.
                if (worker.CancellationPending == true)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }
                // Several items may reach the same subfolder at once; Directory.CreateDirectory
                // does nothing if the folder already exists.
                string dir = Path.GetDirectoryName(relOutPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);  //创建文件夹
                }

                Util.setBlank(ref relOutPath);
                Util.setBlank(ref file);
                // The command line is the fixed options, then the target after -output, and the
                // source last, both passed through setBlank first.
                var tmp = new Process
                {
                    StartInfo =
                        {
                            FileName = Path.Combine(path,"tools","EtcTool.exe"),
                            Arguments = paramsStr  + relOutPath + " " + file ,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                        }
                };

                tmp.Start();
                // Registered by process id as soon as it starts, so the completion handler can
                // find and kill it if it is still running.
                runningTools[tmp.Id] = tmp;
                // Standard output is read asynchronously while standard error is read to its end,
                // so neither redirected pipe can fill up and block the tool while the other is
                // being drained.
                var outTask = tmp.StandardOutput.ReadToEndAsync();
                string errString = tmp.StandardError.ReadToEnd();
                Console.WriteLine("errString" + errString);
                // Any text on standard error counts as a failure for this png: errorStr keeps the
                // latest message and errorPngName collects the file names for the final message.
                if (!string.IsNullOrEmpty(errString))
                {
                    errorStr = errString;
                    errorPngName = errorPngName + file + "\n";
                }

                string strOuput = outTask.Result;
                Console.WriteLine("strOuput:" + strOuput);
                tmp.WaitForExit();
                Process removed;
                runningTools.TryRemove(tmp.Id, out removed);
                tmp.Close();
                file_num++;
                worker.ReportProgress(file_num);
            });
            //  ETC图压缩2
            var files = Directory.GetFiles(outPath2, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            var task2 = System.Threading.Tasks.Parallel.ForEach(files, options, (file2, state) =>  //多线程进行图片压缩，提高效率
            {
                var strs2 = file2.Split(new string[] { Path.Combine(outName, "outCaChe") }, StringSplitOptions.RemoveEmptyEntries);

                if (strs2[1] == string.Empty)
                    return;
                var relOutPath = outPath + strs2[1];
                if (worker.CancellationPending == true)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }
                string pyArgs = GetPythonArgs(file2, relOutPath);
                var tmp2 = new Process
                {
                    StartInfo =
                        {
                            FileName = Path.Combine(path,"tools","CallPython.exe"),
                            Arguments = pyArgs ,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                        }
                };

                tmp2.Start();
                runningTools[tmp2.Id] = tmp2;
                var outTask = tmp2.StandardOutput.ReadToEndAsync();
                string errString = tmp2.StandardError.ReadToEnd();
                Console.WriteLine("errString" + errString);
                if (!string.IsNullOrEmpty(errString))
                {
                    // Only errorStr is set here, so a failure in this pass adds no file name to
                    // errorPngName.
                    errorStr = errString;
                }

                string strOuput = outTask.Result;
                Console.WriteLine("strOuput:" + strOuput);
                tmp2.WaitForExit();
                Process removed;
                runningTools.TryRemove(tmp2.Id, out removed);
                tmp2.Close();
                file_num++;
                worker.ReportProgress(file_num);
            });
        }

        /// <summary>
        /// Kills tools still running, deletes the cache folder with its contents, then shows one
        /// message: the worker's exception if there was one, otherwise the list of pngs the tools
        /// reported errors for, otherwise success.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            bgWorker.CancelAsync();
            // Every process on the system is listed and matched against the ids in runningTools;
            // entries are removed as each tool exits, so only tools still registered at this point
            // are killed.
            Process[] processes = Process.GetProcesses();
            for (int i = 0; i <= processes.Length - 1; i++)
            {
                if (runningTools.ContainsKey(processes[i].Id))
                {
                    processes[i].Kill();
                }
            }
            runningTools.Clear();
            //删除临时文件目录
            if (Directory.Exists(outPath2))
            {
                // Deleted after every run, so only the second pass's output under outPath is left.
                Directory.Delete(outPath2, true);
            }
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "消息");
            }
            else if (!string.IsNullOrEmpty(errorStr))
            {
                MessageBox.Show("部分图片已加密或不是地图资源 无法压缩 可忽略\n" + errorPngName, "消息");
            }
            else
            {
                MessageBox.Show("运行成功", "消息");
            }
        }

        /// <summary>
        /// Single-pass run: each png goes through pngquant.exe into the same relative place under
        /// outPath, with no cache folder, so the bar needs one report per file.
        /// </summary>
        private void BtnCommandClicked2(object sender, RoutedEventArgs e)
        {
            if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！");
                return;
            }

            SetProcedureState(true);
            errorStr = "";
            SaveVersions();
            inPath = textBox1.Text;
            outName = Path.GetFileNameWithoutExtension(textBox1.Text);
            outPath = Path.Combine(textBox2.Text, outName);
            Util.CreateDir(outPath);
            var files = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            filelist = new List<string>();
            int fileCount = 0;
            foreach (var file in files)
            {
                fileCount++;
                filelist.Add(file);
            }
            progressBar1.Maximum = fileCount;
            // 工作的线程
            bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            bgWorker.DoWork += DoWork_Handler2;
            bgWorker.ProgressChanged += ProgressChanged_Handler;
            bgWorker.RunWorkerCompleted += RunWorkerCompleted_Handler2;
            if (bgWorker.IsBusy != true)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        private void DoWork_Handler2(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            string path = Environment.CurrentDirectory;
            var ct = cts.Token;

            int file_num = 0;   //reportProgress中报告进度是已经完成的进度数量，必须这样来报告
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = 10,
                CancellationToken = ct // 将CancellationToken对象传入ParallelOptions
            };
            // Arguments become --force --speed=1 --output, then the target, then the source;
            // --force lets pngquant overwrite an existing target file.
            string paramsStr = "--force --speed=1 --output ";
            var task1 = System.Threading.Tasks.Parallel.ForEach(filelist, options, (file, state) =>  //多线程进行图片压缩，提高效率
            {
                var strs = file.Split(new string[] { inPath }, StringSplitOptions.RemoveEmptyEntries);
                if (strs[0] == string.Empty)
                    return;
                var relOutPath = outPath + strs[0];
                if (worker.CancellationPending == true)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }
                string dir = Path.GetDirectoryName(relOutPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);  //创建文件夹
                }
                // setBlank takes its argument by ref, so it works on copies, and relOutPath and
                // file keep their values.
                string relOutPath2 = relOutPath;
                string file2 = file;
                Util.setBlank(ref relOutPath2);
                Util.setBlank(ref file2);
                var tmp = new Process
                {
                    StartInfo =
                        {
                            FileName = Path.Combine(path,"tools","pngquant.exe"),
                            Arguments = paramsStr  + relOutPath2 + " " + file2 ,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                        }
                };

                tmp.Start();
                runningTools[tmp.Id] = tmp;
                // Only standard error is read; its text is appended to errorStr, so messages from
                // several files accumulate.
                string errString = tmp.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(errString))
                {
                    errorStr = errorStr + errString;
                }
                tmp.WaitForExit();
                Process removed;
                runningTools.TryRemove(tmp.Id, out removed);
                tmp.Close();
                file_num++;
                worker.ReportProgress(file_num);
            });
        }

        /// <summary>
        /// Same cleanup as RunWorkerCompleted_Handler without the cache deletion; when any tool
        /// wrote to standard error, the collected text itself is shown.
        /// </summary>
        private void RunWorkerCompleted_Handler2(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            bgWorker.CancelAsync();

            Process[] processes = Process.GetProcesses();
            for (int i = 0; i <= processes.Length - 1; i++)
            {
                if (runningTools.ContainsKey(processes[i].Id))
                {
                    processes[i].Kill();
                }
            }
            runningTools.Clear();
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "消息");
            }
            else if (!string.IsNullOrEmpty(errorStr))
            {
                MessageBox.Show(errorStr, "消息");
            }
            else
            {
                MessageBox.Show("运行成功", "消息");
            }
        }
        /// <summary>
        /// Runs entirely on the UI thread with no worker and no progress: it checks that both
        /// folders exist, copies the input tree to outPath, then encrypts the copies in place; the
        /// files in the input folder are not written.
        /// </summary>
        private void BtnCommandClicked3(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("请选择导入目录！");
                return;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                MessageBox.Show("请选择导出目录！");
                return;
            }
            SaveVersions();

            inPath = textBox1.Text;
            outName = Path.GetFileNameWithoutExtension(textBox1.Text);
            outPath = Path.Combine(textBox2.Text, outName);
            Util.CreateDir(outPath);
            //获取加密标识和key
            string signStr = Util.GoGotSign();
            // The marker's UTF-8 bytes serve both as the test for an already-encrypted file and as
            // the prefix written before the ciphertext.
            string xxteaKey = Util.GoGotKey();
            //2、复制文件
            CopyFile(inPath, outPath);

            //3、遍历加密；加密标识放头部
            var files2 = Directory.GetFiles(outPath, "*.*", SearchOption.AllDirectories);
            // Every copied file is visited, not only pngs; the data_config test is a substring
            // match on the path, so anything under outPath\data_config, or under a sibling whose
            // name starts with data_config, stays unencrypted.
            foreach (var file in files2)
            {
                // 文件不是配置项则加密
                if (!file.Contains(Path.Combine(outPath, "data_config")))
                {
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
                    {
                        int fileLength = (int)fs.Length;
                        // Empty files are left as they are.
                        if (fileLength == 0)
                        {
                            continue;
                        }
                        byte[] data = new byte[fileLength];
                        //读取头部
                        int count = fs.Read(data, 0, (int)data.Length);
                        byte[] pb = System.Text.Encoding.UTF8.GetBytes(signStr);
                        // A marker found anywhere in the content, not only at the start, marks the
                        // file as done, so running this button again over the same output does not
                        // encrypt a file twice.
                        var startIndexs = indexOf(data, pb);
                        //文件已加密
                        if (startIndexs.Count != 0)
                        {
                            continue;
                        }
                        byte[] data2 = Xxtea.XXTEA.Encrypt(data, xxteaKey);
                        //加密标识拼接
                        byte[] data3 = new byte[pb.Length + data2.Length];
                        pb.CopyTo(data3, 0);
                        data2.CopyTo(data3, pb.Length);

                        fs.Seek(0, SeekOrigin.Begin);//游标放开头
                        // Truncating before writing removes every old byte, so nothing of the
                        // original content remains past the end of the new data.
                        fs.SetLength(0);//清空流
                        fs.Write(data3, 0, data3.Length);
                    }
                }
            }
            MessageBox.Show(("加密完成！"));
        }
        #region  复制文件
        /// <summary>
        /// Recursively copies every file and subfolder of srcPath into aimPath, overwriting
        /// existing files and lower-casing each file's extension, e.g. Icon.PNG is copied as
        /// Icon.png; folder names are kept as they are. Exceptions are rethrown to the caller.
        /// </summary>
        private static void CopyFile(string srcPath, string aimPath)
        {
            try
            {
                // 检查目标目录是否以目录分割字符结束如果不是则添加之
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                    aimPath += Path.DirectorySeparatorChar;
                // 判断目标目录是否存在如果不存在则新建之
                if (!Directory.Exists(aimPath))
                    Directory.CreateDirectory(aimPath);
                // 得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
                string[] fileList = Directory.GetFileSystemEntries(srcPath);
                //遍历所有的文件和目录
                foreach (string file in fileList)
                {
                    //先当作目录处理如果存在这个目录就递归Copy该目录下面的文件

                    if (Directory.Exists(file))
                        CopyFile(file, aimPath + Path.GetFileName(file));
                    //否则直接Copy文件
                    else
                     
                        File.Copy(file, aimPath + Path.GetFileNameWithoutExtension(file)+Path.GetExtension(file).ToLower(), true);
                
                }
            }
            catch (Exception ss)
            {
                throw;
            }
        }
        #endregion

        #region 检索查询 返回data data――pattern中的索引
        /// <summary>
        /// Searches by brute force and returns every start index where pattern occurs in data,
        /// overlapping matches included: data {1,1,1} with pattern {1,1} gives [0, 1]. Empty data
        /// gives an empty list; an empty pattern on non-empty data matches at every index from 0 to
        /// data.Length.
        /// </summary>
        public static List<int> indexOf(byte[] data, byte[] pattern)
        {
            List<int> indexs = new List<int>();
            if (data.Length == 0 || data.Length < pattern.Length)
            {
                return indexs;
            }
            int end = data.Length - pattern.Length;
            bool found = false;
            //遍历data
            for (int i = 0; i <= end; i++)
            {
                int j = 0;
                // The loop condition sets found: when j reaches pattern.Length the left test
                // fails, found becomes true and the loop ends; a mismatch leaves through break
                // with found still false.
                while (j < pattern.Length || !(found = j == pattern.Length))//遍历pattern，判断data[i..j]==pattern
                {
                    if (data[i + j] != pattern[j])
                    {
                        break;
                    }
                    j++;
                }
                if (found)
                {
                    // Reset so the next start index is tested fresh.
                    found = false;//要重新变为false
                    indexs.Add(i);
                }
            }
            return indexs;
        }
        #endregion

        bool explainState;
        private string tempPath;
        /// <summary>
        /// Each click toggles explan between hidden and visible, with explainState remembering
        /// which was last set; it starts false, so the first click shows it.
        /// </summary>
        private void MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (explainState)
            {
                explan.Visibility = Visibility.Hidden;
                explainState = false;
            }
            else {
                explan.Visibility =Visibility.Visible;
                explainState = true;
            }
        }
    }
}
