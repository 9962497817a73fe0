/*
 * Packs a resource folder: the user picks input and output folders and a version, browses the
 * input tree, and marks which files under scene, mp3 and anim go into the hot-update set. The
 * choices are kept in four path-keyed dictionaries of bool? flags, which InitConfig fills with
 * defaults and passes to every list row. StartComZip checks the input on the UI thread. A
 * BackgroundWorker then copies files into output_<version>\__tmp\hotupdate_temp, and
 * BlackWorkerCompleted launches tools\CallPython.exe with an &&-joined argument string. Progress
 * comes from a shared counter, which the copy loop and stage lines on the packer's stdout raise. A
 * 100 ms timer polls that counter until the Exited handler clears _isRun.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace WpfApp1
{
    /// <summary>
    /// MoreDev.xaml 的交互逻辑
    /// </summary>
    public partial class MoreDev : Window
    {

        /// <summary>
        /// Key under which Util stores this window's saved input, output and version values.
        /// </summary>
        private const string FolderName = "gen_zip";
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Progress numerator. The worker raises it once per file it handles, and each stage marker
        /// the packer prints adds one more. HandleTime divides it by _createMaxCount.
        /// </summary>
        private int _createCount = 0;//创建数量
        /// <summary>
        /// Progress denominator. SetProcedureState sets it to 100, then CalcMaxNum replaces it with
        /// the input's file count plus its directory count.
        /// </summary>
        private int _createMaxCount = 0;//创建数量最大值
        private System.Windows.Forms.Timer _timerGetTime;//计时器
        /// <summary>
        /// CmdProcess_Exited clears this flag. The next timer tick sees false, stops the timer and
        /// restores the idle controls.
        /// </summary>
        private bool _isRun = true;
        /// <summary>
        /// 1 when the encrypt box was checked at start, else 0. It is sent as its own field in the
        /// packer arguments.
        /// </summary>
        private int isCheckedEncrypt = 0;//是否加密
        private string sign;
        private string sign2;
        public event DelReadStdOutputGen ReadStdOutput;//标准输出
        public event DelReadErrOutputGen ReadErrOutput;//错误输出
        /// <summary>
        /// Saved show-mode setting. The value "1" makes InitLoadAnim skip building the spin
        /// storyboard, so the loading image appears without rotating.
        /// </summary>
        private string cbShowMod = null;
        /// <summary>
        /// Key read by UpdateNewKey. It is the last field of the packer arguments, and a null value
        /// interpolates as empty text.
        /// </summary>
        private string useKey = null;
        /// <summary>
        /// Snapshots of the chosen folders, taken on the UI thread in StartComZip, so the worker
        /// thread uses these instead of reading the text boxes.
        /// </summary>
        private string inPath = null;
        private string outPath = null;
        private bool explainState = false;
        Process exeProcess;
        /// <summary>
        /// Status text written by the start code and by ReadStdOutputAction. Each timer tick copies
        /// it into comLab.
        /// </summary>
        private object comStr; //提醒显示的
        private int pixCount;
        private int noEtcCount;
        /// <summary>
        /// Upper limit for the displayed percentage. It is reset to 99 at each start and raised by
        /// late packer stages, so the bar does not reach 100 while the packer still runs.
        /// </summary>
        private double maxPencent = 99;
        Storyboard animSb;
        private string showStr = string.Empty;
        private string noEtcCountMes = string.Empty;
        private string errorStr = "";
        private Window setPath = null;//设置钥匙窗口
        public CloseSetDel closeSetFunc;
        /// <summary>
        /// Include flag per absolute directory path under scene, mp3 and anim, with null allowed as
        /// a third state. All four maps are handed to every MoreEditShowInfo, and the worker reads
        /// resFileConfig to decide which of those files are copied.
        /// </summary>
        private Dictionary<string, bool?> dirConfig = new Dictionary<string, bool?>();
        private Dictionary<string, bool?> fileConfig = new Dictionary<string, bool?>();
        private Dictionary<string, bool?> resDirConfig = new Dictionary<string, bool?>();
        private Dictionary<string, bool?> resFileConfig = new Dictionary<string, bool?>();

        /// <summary>
        /// Path of data_config\dev_zip_config.json under the input folder. WindowLoaded sets it,
        /// and the reset button deletes that file.
        /// </summary>
        private string jsonPath;

        /// <summary>
        /// Direction flag shared by the time sort and the name sort. Each sort click flips it, so
        /// consecutive clicks alternate between ascending and descending.
        /// </summary>
        private bool isTimeSort = false;//是否排序
        /// <summary>
        /// Rebuilt by InitConfig: each existing scene, mp3 and anim folder with all its subfolders,
        /// and every file found under them.
        /// </summary>
        private List<string> allDirList;
        private List<string> allFileList;

        public MoreDev()
        {
            InitializeComponent();
            AddToolTip();
            this.Title += Util.GetWebsiteStr();
            // An empty list until the input folder exists, so the select and sort handlers have a
            // list to walk.
            fileListView.ItemsSource = new ObservableCollection<MoreEditShowInfo>();
            // This delegate points at UpdateNewKey and is handed to each key window that
            // BtnChangeKeyClicked opens.
            closeSetFunc = UpdateNewKey;
        }

        private void AddToolTip()
        {
            btn_start.ToolTip = "包含所有资源(后台--更新配置--母版资源更新--资源上传)\n打包好的整包不能超过5G,热更补丁最好不超过300MB"; //这里为Button添加了一个按钮的提醒
            btnReset.ToolTip = "第一次上传包或更新内容不全 请重置\n, 重置后将更新全部内容!";
        }


        //获取路径
        public string GetButton_Click(string pathType)
        {
            // Shows a folder picker preloaded with the folder saved under pathType ("input" or
            // "output"). On OK the pick is saved and returned. On cancel the saved folder is
            // returned, so the text box gets its previous value back. Read or save failures are
            // shown in a message and rethrown to the click handler.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            //是添加新建按钮
            dialog.ShowNewFolderButton = true;
            string path = "";
            try
            {
                path = Util.GetFolderPath(FolderName, pathType);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("获取路径失败：{0}", ex));
                throw;
            }
            dialog.SelectedPath = path;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = dialog.SelectedPath;
                try
                {
                    Util.SaveFolderPath(FolderName, pathType, path);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(string.Format("保存路径失败：{0}", ex));
                    throw;
                }
            }

            return path;
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            textBox1.Text = GetButton_Click("input");

        }

        private void BtnOutFileClicked(object sender, RoutedEventArgs e)
        {
            textBox2.Text = GetButton_Click("output");
        }

        //保存版本号
        private void SaveVersions()
        {
            // Stores the version and the output folder so WindowLoaded can restore them. The input
            // folder is saved separately on every edit of its text box.
            Util.SaveFolderPath(FolderName, "versions", textBox3.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }


        private void InputTextChange(object sender, TextChangedEventArgs e)
        {
            // Runs on each text change, including the one WindowLoaded makes. The folder is saved,
            // the default flags are rebuilt and the list is reloaded from the new root. RushDirMes
            // returns early while the text is not an existing folder.
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            if (dirConfig != null)
            {
                InitConfig();
                RushDirMes(textBox1.Text);
            }

        }


        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the remark image from the tools folder under the working directory with its
            // default program. Nothing happens if the file is missing.
            string mPath = Path.Combine(Environment.CurrentDirectory, "tools", "remarkDev.png");
            if (File.Exists(mPath))
            {
                Process.Start(mPath);
            }
        }

        private void Helpclick(object sender, EventArgs e)
        {
            // Opens the help page in the default browser.
            Process.Start("http://engine-doc.example/web/#/38/5028");
        }

        /// <summary>
        /// 初始化加载动画
        /// </summary>
        private void InitLoadAnim()
        {
            // The image stays hidden until StartLoadAnim. In show mode "1" no storyboard is made
            // and animSb stays null, so Start and Stop only change its visibility.
            imgLoad.Visibility = Visibility.Hidden;
            if (cbShowMod != "1")
            {
                RotateTransform transform1 = new RotateTransform();  //声明一个变形
                imgLoad.RenderTransform = transform1; //应用
                imgLoad.RenderTransformOrigin = new Point(0.5, 0.5); //设置变换原始化点

                // One full turn from 0 to 360 degrees each second, repeated forever. It drives the
                // Angle of the RotateTransform set above, whose origin is the image's center.
                DoubleAnimation doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
                doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

                animSb = new Storyboard();
                animSb.Children.Add(doubleAnimation);

                Storyboard.SetTarget(doubleAnimation, imgLoad);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.Angle"));

            }
        }

        /// <summary>
        /// 开始播放旋转动画
        /// </summary>
        private void StartLoadAnim()
        {
            //图片显示
            imgLoad.Visibility = Visibility.Visible;
            if (animSb != null)
            {
                //动画开始执行
                animSb.Begin();
            }
        }

        /// <summary>
        /// 终止旋转动画
        /// </summary>
        private void StopLoadAnim()
        {
            //图片隐藏
            imgLoad.Visibility = Visibility.Hidden;

            if (animSb != null)
            {
                animSb.Stop();
            }
        }

        private void SetProcedureState(bool state)
        {
            // Called both at start and at stop. Both paths reset the bar, the percentage label,
            // the status text and the percent cap. Starting also zeroes the counter and sets a
            // placeholder total of 100, which CalcMaxNum replaces.
            this.progressBar1.Value = 0;
            //显示：进度描述
            LabelProgress.Content = "0%";
            //进度中的描述文字，为动态变量
            this.comStr = "";
            maxPencent = 99;
            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
                comLab.Visibility = Visibility.Visible;
                _createCount = 0;
                _createMaxCount = 100;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
                // Stopping is reached from HandleTime after the packer exits, or from
                // BlackWorkerCompleted when copying failed.
                comLab.Visibility = Visibility.Hidden;
                StopLoadAnim();
            }

        }

        private void windows_close(object sender, CancelEventArgs e)
        {
            try
            {
                // Closing the window stops polling and releases this window's handle on the packer
                // process. Process.Close frees the handle without ending the process, so the loop
                // below ends packer processes by name.
                if (_timerGetTime != null)
                {
                    _timerGetTime.Stop();
                }
                if (exeProcess != null)
                {
                    exeProcess.Close();
                }

                // Processes whose name contains "CallPython" are killed, not only the one this
                // window started. Errors in this block are ignored, so the main scene is still
                // shown.
                Process[] processes = Process.GetProcesses();
                for (int i = 1; i <= (processes.Length - 1); i++)
                {
                    if (processes[i].ProcessName.Contains("CallPython"))
                        processes[i].Kill();
                }
            }
            catch (Exception)
            {
            }
            // Returns the user to the main window kept by Util.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        /// <summary>
        /// 获取用来提交的字符串
        /// </summary>
        /// <param name="outPath"></param>
        /// <returns></returns>
        private string GetPythonArgs(string outPath, string outStr)
        {

            //方法名
            string doFunName = "more_assets_dev";
            // Whitespace is removed from the version here, for example "1. 2" becomes "1.2". The
            // output folder name built in StartComZip uses the version as typed.
            string justVersion = System.Text.RegularExpressions.Regex.Replace(textBox3.Text, @"\s", "");

            string textBox1 = this.textBox1.Text;
            Util.setBlank(ref textBox1);

            Util.setBlank(ref outPath);
            Util.setBlank(ref justVersion);
            Util.setBlank(ref outStr);

            // Nine fields joined by "&&": the word function, the packer entry name, the input
            // folder, the output folder, the version, the extra string, the 0 or 1 encryption
            // flag, a fixed 0 and the key.
            string callString = $"function&&{doFunName}&&{textBox1}&&{outPath}&&{justVersion}&&{outStr}&&{isCheckedEncrypt}&&0&&{useKey}";
            return callString;
        }

        //点击开始执行压缩
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            StartComZip();
        }

        /// <summary>
        /// 修改钥匙
        /// </summary>
        private void BtnChangeKeyClicked(object sender, RoutedEventArgs e)
        {
            // Keeps at most one key window: an open one is closed before a new one is made, with
            // this window as its owner.
            if (setPath != null)
            {
                setPath.Close();
            }
            setPath = new SetPath(null, closeSetFunc);
            setPath.Owner = this;
            setPath.Show();
            Util.SetWindowOwner(setPath, this);
        }

        /// <summary>
        /// 更新显示密钥
        /// </summary>
        public void UpdateNewKey()
        {
            // Treats the key label as Grid1's only child. Removing the first child means repeated
            // calls replace the label instead of stacking new ones.
            if (Grid1.Children.Count > 0)
            {
                Grid1.Children.Remove(Grid1.Children[0]);
            }

            // The saved key is shown in full, or a default caption when it is empty. Clicking the
            // link reopens the key window.
            useKey = Util.GetFolderPath("SetPath", "newKey");
            var visitBtn = "密钥:默认密码";
            if (!string.IsNullOrEmpty(useKey))
            {
                visitBtn = "密钥:" + useKey;
            }
            Label label_1 = new Label();
            Hyperlink hyperlink_1 = new Hyperlink(new Run(visitBtn));
            hyperlink_1.Click += BtnChangeKeyClicked;
            label_1.Content = hyperlink_1;
            Grid1.Children.Add(label_1);
        }
        private void StartComZip()
        {
            //检查数据合法性
            if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
            {
                // Start checks run in this order: both folders chosen, a version typed, then both
                // folders exist. Each failure shows a message and nothing starts.
                System.Windows.MessageBox.Show("请选择文件！");
                return;
            }
            if (textBox3.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("请输入版本号！");
                return;
            }
            //文件存在性
            if (!Directory.Exists(textBox1.Text))
            {
                System.Windows.MessageBox.Show("导入目录不存在");
                return;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                System.Windows.MessageBox.Show("导出目录不存在");
                return;
            }

            inPath = textBox1.Text;
            // Output goes to output_<version> inside the chosen output folder. For example, D:\out
            // with version 1.0 gives D:\out\output_1.0. The worker creates the temp folders below
            // it.
            outPath = Path.Combine(textBox2.Text, "output_" + textBox3.Text);
            Util.CreateDir(outPath);


            //设置标题栏状态
            SetProcedureState(true);
            StartLoadAnim();
            SetProcedureState(true);
            comStr = "拷贝资源请等待";
            // CalcMaxNum must follow SetProcedureState. The state reset sets the total to 100, and
            // CalcMaxNum then overwrites it with the real count.
            CalcMaxNum();
            // Set for this run; CmdProcess_Exited clears it again when the packer ends.
            _isRun = true;

            SaveVersions();
            errorStr = "";

            // The encryption choice is read now, on the UI thread. GetPythonArgs reads this field
            // after the copy finishes.
            isCheckedEncrypt = cbEncrypt.IsChecked == true ? 1 : 0;
            // The copy runs in DoWork, off the UI thread. RunWorkerCompleted comes back on the UI
            // thread to start the packer.
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(BlackWorkerHandler);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BlackWorkerCompleted);
            if (!backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync();
        }

        //工作线程, 另线程调用原线程的方式是：调用ReportProgress
        private void BlackWorkerHandler(object sender, DoWorkEventArgs args)
        {

            // Path.Combine returns its second argument unchanged when that argument starts with a
            // backslash, so this is just "\.". The filters below therefore drop any path
            // containing a folder or file name that begins with a dot.
            string topSpDir = Path.Combine(inPath, "\\.");
            foreach (string s in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                 .Where(s => (!s.Contains("\\.svn") && !s.Contains("\\.git") && !s.Contains("\\.996") && !s.Contains(topSpDir))))
            {
                try
                {
                    // Read-only attributes are cleared. A failure here is ignored, and the file is
                    // still processed.
                    if (File.GetAttributes(s).ToString().IndexOf("ReadOnly") != -1)
                    {
                        File.SetAttributes(s, System.IO.FileAttributes.Normal);
                    }
                }
                catch (Exception)
                {
                }

                string ext = Path.GetExtension(s);
                // Only the exact upper-case forms match. Such a file is renamed in place with a
                // lower-case extension: bg.PNG becomes bg.png, while bg.Png is left alone.
                if (ext == ".PNG" || ext == ".JPG" || ext == ".JPEG" || ext == ".MP3")
                {
                    string ns = Path.Combine(Path.GetDirectoryName(s), Path.GetFileNameWithoutExtension(s) + ext.ToLower());
                    File.Move(s, ns);
                }
            }

            // Layout under the output folder: __tmp\hotupdate_temp receives the copies, and an
            // empty __tmp\hotupdate is created next to it.
            var tmpPath = Path.Combine(outPath, "__tmp");
            Util.CreateDir(tmpPath);
            var hotupdate_temp = Path.Combine(tmpPath, "hotupdate_temp");
            Util.CreateDir(hotupdate_temp);//热更新目录临时目录
            Util.CreateDir(Path.Combine(tmpPath, "hotupdate"));

            var animDir = Path.Combine(inPath, "anim");
            var sceneDir = Path.Combine(inPath, "scene");
            var mp3Dir = Path.Combine(inPath, "mp3");
            var ignoresList = Util.GetIgnoresList();
            var tokenSource = new CancellationTokenSource();
            // Up to four files are copied at once. The files are listed again after the renames
            // above. Only dot paths are filtered here, since .svn, .git and .996 folders already
            // start with a dot.
            Parallel.ForEach(Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                .Where(s => (!s.Contains(topSpDir)))
                , new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = tokenSource.Token }, (filePath, state) =>
                {
                    //配置文件不拷贝
                    if (filePath.Contains("sui_editor_export.txt") || filePath.Contains("dev_zip_config.json") || filePath.Contains("too_bigger_textures.json"))
                    {
                        // These names are matched anywhere in the path, so such config files are
                        // skipped in any folder.
                        return;
                    }
                    // Each ignore-list entry is joined to the input folder, and any file under the
                    // resulting path is skipped.
                    foreach (var ignone in ignoresList)
                    {
                        var nPath = Path.Combine(inPath, ignone);
                        if (filePath.Contains(nPath))
                        {
                            return;
                        }
                    }
                    // Files in scene, mp3 and anim are copied only when their name contains _9999_
                    // or resFileConfig marks them true, and a file with no entry is skipped. For
                    // example, anim\hero_9999_run.png is copied, but anim\hero_run.png only if it
                    // is marked.
                    if (filePath.Contains(animDir) || filePath.Contains(sceneDir) || filePath.Contains(mp3Dir))
                    {

                        var cTime = Path.GetFileNameWithoutExtension(filePath).Contains("_9999_");

                        if (cTime || resFileConfig.TryGetValue(filePath, out bool? isRes) && isRes == true)
                        {
                            //文件名带_9999_的是资源文件
                            var newPath = filePath.Replace(inPath, hotupdate_temp);
                            // The target keeps the path relative to the input folder:
                            // D:\res\anim\a.png becomes <out>\__tmp\hotupdate_temp\anim\a.png.
                            // File.Copy does not overwrite, so an existing target throws.
                            // Parallel.ForEach gathers such errors into an AggregateException,
                            // which BlackWorkerCompleted receives as args.Error.
                            Util.CheckDir(Path.GetDirectoryName(newPath));
                            File.Copy(filePath, newPath);
                        }
                    }
                    else
                    {
                        //其他的拷贝到这个里面
                        var newPath = filePath.Replace(inPath, hotupdate_temp);
                        Util.CheckDir(Path.GetDirectoryName(newPath));
                        File.Copy(filePath, newPath);
                    }

                    // Each file that passes the skip checks counts one step, whether it was copied
                    // or not. CalcMaxNum counted files and folders up front.
                    _createCount += 1;

                });
        }

        /// <summary>
        /// This runs on the UI thread after DoWork returns, and it starts the packer unless DoWork
        /// threw. The packer is located through the current working directory, not the
        /// executable's folder.
        /// </summary>
        private void BlackWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                SetProcedureState(false);
                System.Windows.MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            //获取当前文件夹地址
            string appPath = System.Environment.CurrentDirectory;
            // The extra argument is empty for this build, and the output folder is the one set in
            // StartComZip.
            string argus = GetPythonArgs(this.outPath, "");
            // Lets pending window messages run before the process is created.
            System.Windows.Forms.Application.DoEvents();

            exeProcess = new Process();

            exeProcess.StartInfo.FileName = Path.Combine(appPath, "tools", "CallPython.exe");
            exeProcess.StartInfo.Arguments = argus;
            exeProcess.StartInfo.CreateNoWindow = true;
            exeProcess.StartInfo.UseShellExecute = false;
            exeProcess.StartInfo.RedirectStandardInput = true;  //重定向标准输入
            exeProcess.StartInfo.RedirectStandardOutput = true;
            exeProcess.StartInfo.RedirectStandardError = true;
            //进程的输出
            exeProcess.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
            //进程的错误
            exeProcess.ErrorDataReceived += new DataReceivedEventHandler(P_ErrorDataReceived);
            // Without this the Exited event is never raised.
            exeProcess.EnableRaisingEvents = true;
            exeProcess.Exited += new EventHandler(CmdProcess_Exited);
            exeProcess.Start();
            //异步获取输出和错误输出
            exeProcess.BeginOutputReadLine();
            exeProcess.BeginErrorReadLine();

            //启动计时器
            _timerGetTime = new System.Windows.Forms.Timer();
            _timerGetTime.Tick += new EventHandler(HandleTime);
            _timerGetTime.Interval = 100;
            _timerGetTime.Enabled = true;
            _timerGetTime.Start();
        }

        //计时器事件
        public void HandleTime(Object myObject, EventArgs myEventArgs)
        {

            // After the packer exits, the first tick stops polling and resets the controls.
            if (!_isRun)
            {
                _timerGetTime.Stop();
                SetProcedureState(false);
                return;

            }
            // Percentage of counted steps, rounded to two places and capped by maxPencent. For
            // example, 45 of 180 steps gives 25. 300 of 180 gives 166.67, which shows as 99 until
            // late packer stages lift the cap.
            double stepChange = _createCount * 100.0 / _createMaxCount;
            stepChange = Math.Round(stepChange, 2);
            stepChange = stepChange > maxPencent ? maxPencent : stepChange;
            this.progressBar1.Value = stepChange;
            //显示：进度百分比
            LabelProgress.Content = stepChange.ToString() + "%";
            //进度中的描述文字，为动态变量

            comLab.Content = this.comStr;
        }
        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // WindowLoaded hooks these events to ReadStdOutputAction and ReadErrOutputAction,
            // which then run on the reader thread, not the UI thread.
            if (e.Data != null)
                ReadStdOutput?.Invoke(e.Data);
        }

        //执行出错
        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
                ReadErrOutput?.Invoke(e.Data);
        }

        private void ReadStdOutputAction(string result)
        {
            // Each packer stage marker in a stdout line adds one step and sets the status text,
            // and only the first matching marker counts per line. The last three stages raise the
            // cap, so the bar passes 99 only near the end.
            if (result.Contains("copy_hotupdate_walk"))
            {
                _createCount += 1;
                comStr = "正在拷贝普通资源";
            }
            else if (result.Contains("copy_addition_walk"))
            {
                _createCount += 1;
                comStr = "正在拷贝热更目录资源";
            }
            else if (result.Contains("generate_assets"))
            {
                _createCount += 1;
                comStr = "正在拷贝首包资源";
            }
            else if (result.Contains("gen_webres_walk"))
            {
                _createCount += 1;
                comStr = "正在拷贝地图和特效资源";
            }
            else if (result.Contains("create_apkres_zip"))
            {
                _createCount += 1;
                comStr = "正在生成首包压缩包apkres.zip";
                maxPencent = 99.2;
            }
            else if (result.Contains("create_output_zip"))
            {
                _createCount += 1;
                comStr = "正在生成总压缩包output.zip  生成压缩包较慢请稍等";
                maxPencent = 99.5;
            }
            else if (result.Contains("clear_temp"))
            {
                _createCount += 1;
                comStr = "清理缓存";
                maxPencent = 99.98;
            }
        }

        private void ReadErrOutputAction(string result)
        {
            // All stderr text is collected, and CmdProcess_Exited treats a non-empty result as
            // failure.
            Console.WriteLine(result + " " + "ReadErrOutputAction");
            errorStr += result;
        }

        //执行结果
        private void CmdProcess_Exited(object sender, EventArgs e)
        {
            // Exited is raised on a thread-pool thread. Clearing _isRun lets the UI-thread timer
            // stop and reset the controls on its next tick. WaitForExit first waits until the
            // redirected output and error have been read to their end, so errorStr is complete.
            exeProcess.WaitForExit();
            _isRun = false;
            //执行成功
            if (string.IsNullOrEmpty(errorStr))
            {
                Console.WriteLine("运行成功");
                System.Windows.MessageBox.Show("运行成功", "结果");
            }
            else  //执行失败
            {
                System.Windows.MessageBox.Show("运行失败" + errorStr, "结果");
            }
        }

        //通过IO，计算进度
        private void CalcMaxNum()
        {
            // Total steps = files under anim, mp3 and scene, plus other files outside .svn and
            // .git paths, plus every subfolder. For example, 10 other files, 5 files in anim and 3
            // subfolders give 18.
            string exclude4 = Path.Combine(textBox1.Text, "anim");
            string exclude5 = Path.Combine(textBox1.Text, "mp3");
            string exclude6 = Path.Combine(textBox1.Text, "scene");

            int fileCount = 0;
            int etcSum = 0;
            int noEtcCount = 0;
            int dirsCount = 0;

            if (Directory.Exists(textBox1.Text))
            {
                var etcGroup = Directory.GetFiles(textBox1.Text, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(exclude4) && !s.Contains(exclude5) && !s.Contains(exclude6) && !s.Contains(".svn") && !s.Contains(".git"));
                noEtcCount += etcGroup.Count();

                fileCount = Directory.GetFiles(textBox1.Text, "*.*", SearchOption.AllDirectories).Where(s => s.Contains(exclude4) || s.Contains(exclude5) || s.Contains(exclude6)).Count() + noEtcCount;

                var altlasDirs = Directory.GetDirectories(textBox1.Text, "*.*", SearchOption.AllDirectories);
                dirsCount += altlasDirs.Length;

            }
            _createMaxCount = fileCount + etcSum * 2 + dirsCount;
            Console.WriteLine(_createMaxCount);
        }


        private void RushDirMes(string usePath)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                return;
            }

            // The label shows the path relative to the root: root D:\res and folder D:\res\anim\a
            // give \anim\a. OpenUpClick joins the two back together.
            LbShowRoot.Text = usePath.Replace(textBox1.Text, "");

            ObservableCollection<MoreEditShowInfo> observableCollection = new ObservableCollection<MoreEditShowInfo>();

            var listDirAll = Directory.GetDirectories(usePath, "*.*", SearchOption.TopDirectoryOnly);

            List<string> listDir = new List<string>();

            //根目录需要拍排序
            if (usePath == textBox1.Text)
            {
                // At the root, Compare orders the folders so scene, mp3 and anim come after the
                // others. Below the root, Util.GetSortList orders them.
                foreach (var nD in listDirAll)
                {
                    listDir.Add(nD);
                }
                //如果是主根目录需要插排序
                listDir.Sort((x, y) => Compare(x, y));
            }
            else
            {
                //排序以后的
                listDir = Util.GetSortList(listDirAll);
            }

            //忽略列表
            List<string> ignoresLIst = Util.GetIgnoresList();

            foreach (var nDir in listDir)
            {
                // Dot folders are hidden, and so are folders under any ignore-list entry. Files
                // get different checks below: .git, .svn and \.996.
                if (!nDir.Contains("\\."))
                {
                    bool isIn = false;
                    //避开一部分不用显示的
                    foreach (var ignone in ignoresLIst)
                    {
                        var nPath = Path.Combine(textBox1.Text, ignone);
                        if (nDir.Contains(nPath))
                        {

                            isIn = true;
                            break;
                        }
                    }
                    if (!isIn)
                    {
                        // Each row is given the four shared flag maps, its full path and the root
                        // folder.
                        var fileValue = new MoreEditShowInfo(dirConfig, fileConfig, resDirConfig, resFileConfig, Path.GetFileName(nDir), "文件夹", nDir, true, textBox1.Text);
                        observableCollection.Add(fileValue);
                    }
                }
            }

            var listFile = Util.GetSortList(Directory.GetFiles(usePath, "*.*", SearchOption.TopDirectoryOnly));
            foreach (var nDir in listFile)
            {
                if (nDir.Contains(".git") || nDir.Contains(".svn") || nDir.Contains("\\.996"))
                {
                    continue;
                }

                string itemName = Path.GetFileName(nDir);
                string itemType = Path.GetExtension(nDir);

                // The extension without its dot is shown as the type, for example "png". A file
                // without an extension gets an empty type.
                itemType = itemType.Replace(".", "");

                var fileValue = new MoreEditShowInfo(dirConfig, fileConfig, resDirConfig, resFileConfig, itemName, itemType, nDir, false, textBox1.Text);
                observableCollection.Add(fileValue);
            }

            // The list is replaced rather than updated, so any earlier sort order is dropped.
            fileListView.ItemsSource = observableCollection;
        }

        int Compare(string x, string y)
        {
            // Used only for the root listing. Comparing scene with skill gives 2 against 0, so
            // scene sorts after. Comparing skill with scene gives 0 against 3, so skill sorts
            // first.
            string scenePath = Path.Combine(textBox1.Text, "scene");
            string mp3Path = Path.Combine(textBox1.Text, "mp3");
            string animPath = Path.Combine(textBox1.Text, "anim");


            int xType = 0;
            int yType = 0;


            if (x == scenePath || x == mp3Path || x == animPath)
            {
                xType = 2;
            }
            else if (y == scenePath || y == mp3Path || y == animPath)
            {
                yType = 3;
            }
            return xType.CompareTo(yType);
        }

        private void PMLDDirListNameDouble(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no valid selection does nothing. A file's path is not a folder,
            // so only folders are opened.
            if (this.fileListView.SelectedIndex < 0 || this.fileListView.SelectedIndex > fileListView.Items.Count - 1)
            {
                return;
            }
            string path = (this.fileListView.Items[this.fileListView.SelectedIndex] as MoreEditShowInfo).path;

            if (Directory.Exists(path))
            {
                RushDirMes(path);
            }
        }

        //打开第一级
        private void OpenFirstClick(object sender, RoutedEventArgs e)
        {
            RushDirMes(textBox1.Text);
        }

        private void OpenUpClick(object sender, RoutedEventArgs e)
        {
            // Rebuilds the shown folder's full path from the root plus the relative label and
            // takes its parent. Navigation stops at the root: from root D:\res the parent D:\ is
            // shorter than the root, so nothing happens.
            String upVa =
             Path.GetDirectoryName(textBox1.Text + LbShowRoot.Text.ToString());


            if (!string.IsNullOrEmpty(upVa))
            {
                if (Directory.Exists(upVa) && upVa.Length >= textBox1.Text.Length)
                {
                    RushDirMes(upVa);
                }
            }
        }


        //全选按钮单击
        private void SelAllClick2(object sender, RoutedEventArgs e)
        {
            // Sets IsResPak on each row currently shown. Rows in other folders are untouched.
            ObservableCollection<MoreEditShowInfo> list = fileListView.ItemsSource as ObservableCollection<MoreEditShowInfo>;
            foreach (var obj in list)
            {
                obj.IsResPak = true;
            }
            fileListView.ItemsSource = list;
        }


        int CompareStringCount(string x, string y)
        {
            // Puts longer strings first: lengths 15 and 10 place the 15-character path ahead.
            return y.Length.CompareTo(x.Length);
        }
        //等所有对象创建完成以后需要一次性更新下配置
        private void InitConfig()
        {
            // The maps keep their entries across calls, so earlier choices survive a refresh. Only
            // RestClick replaces them with empty ones.
            if (dirConfig == null)
            {
                dirConfig = new Dictionary<string, bool?>();
            }
            //文件配置
            if (fileConfig == null)
            {
                fileConfig = new Dictionary<string, bool?>();
            }

            if (resDirConfig == null)
            {
                resDirConfig = new Dictionary<string, bool?>();
            }

            if (resFileConfig == null)
            {
                resFileConfig = new Dictionary<string, bool?>();
            }

            allDirList = new List<string>();
            allFileList = new List<string>();

            if (Directory.Exists(textBox1.Text))
            {

                string scenePath = Path.Combine(textBox1.Text, "scene");
                string mp3Path = Path.Combine(textBox1.Text, "mp3");
                string animPath = Path.Combine(textBox1.Text, "anim");
                List<string> changeList = new List<string>();
                changeList.Add(scenePath);
                changeList.Add(mp3Path);
                changeList.Add(animPath);
                foreach (var npath in changeList)
                {
                    if (Directory.Exists(npath))
                    {
                        allDirList.Add(npath);
                        // On every call, each of the three top folders is forced to selected and
                        // not-resource. Subfolders and files get defaults only when they have no
                        // entry yet.
                        dirConfig[npath] = true;
                        resDirConfig[npath] = false;
                        foreach (var nDir in Directory.GetDirectories(npath, "*.*", SearchOption.AllDirectories))
                        {
                            if (!dirConfig.TryGetValue(nDir, out bool? value2))
                            {
                                dirConfig.Add(nDir, true);
                            }
                            if (!resDirConfig.TryGetValue(nDir, out bool? value3))
                            {
                                resDirConfig.Add(nDir, false);
                            }
                            allDirList.Add(nDir);
                        }

                        foreach (var nFile in Directory.GetFiles(npath, "*.*", SearchOption.AllDirectories))
                        {
                            if (!fileConfig.TryGetValue(nFile, out bool? value4))
                            {
                                fileConfig.Add(nFile, true);
                            }

                            // A file whose name contains _9999_ is always marked as a resource,
                            // overriding any earlier false.
                            if (Path.GetFileNameWithoutExtension(nFile).Contains("_9999_"))
                            {
                                resFileConfig[nFile] = true;
                            }
                            else if (!resFileConfig.TryGetValue(nFile, out bool? value5))
                            {
                                resFileConfig.Add(nFile, false);
                            }


                            allFileList.Add(nFile);
                        }
                    }
                }
            }



            // Longest paths first, so each folder is handled before every folder that contains it,
            // because a parent path is always shorter.
            allDirList.Sort((x, y) => CompareStringCount(x, y));

            // A row for the root, built only to call GetIsSel and GetIsRes. Their results are
            // written back over each folder's flags.
            MoreEditShowInfo moreEditShowInfo = new MoreEditShowInfo(dirConfig, fileConfig, resDirConfig, resFileConfig, textBox1.Text, "文件夹", textBox1.Text, true, textBox1.Text);

            foreach (var nPath in allDirList)
            {
                bool? isSel = moreEditShowInfo.GetIsSel(nPath);
                dirConfig[nPath] = isSel;

                bool? isRes = moreEditShowInfo.GetIsRes(nPath);
                resDirConfig[nPath] = isRes;
            }
        }


        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // Both sort handlers copy the shown rows, flip the shared isTimeSort flag and show a
            // new sorted collection. Switching from time sort to name sort keeps alternating the
            // direction.
            ObservableCollection<MoreEditShowInfo> castList = fileListView.ItemsSource as ObservableCollection<MoreEditShowInfo>;
            List<MoreEditShowInfo> sortList = new List<MoreEditShowInfo>();
            foreach (var nDir in castList)
            {
                sortList.Add(nDir);
            }
            //进行指定的排序
            isTimeSort = !isTimeSort;
            sortList.Sort((x, y) => CompareTime(x, y));
            ObservableCollection<MoreEditShowInfo> observableCollection = new ObservableCollection<MoreEditShowInfo>();
            foreach (var nDir in sortList)
            {
                observableCollection.Add(nDir);
            }
            fileListView.ItemsSource = observableCollection;
        }

        private void ContextMenuNameClick(object sender, RoutedEventArgs e)
        {
            ObservableCollection<MoreEditShowInfo> castList = fileListView.ItemsSource as ObservableCollection<MoreEditShowInfo>;
            List<MoreEditShowInfo> sortList = new List<MoreEditShowInfo>();
            foreach (var nDir in castList)
            {
                sortList.Add(nDir);
            }
            //进行指定的排序
            isTimeSort = !isTimeSort;
            sortList.Sort((x, y) => CompareName(x, y));
            ObservableCollection<MoreEditShowInfo> observableCollection = new ObservableCollection<MoreEditShowInfo>();
            foreach (var nDir in sortList)
            {
                observableCollection.Add(nDir);
            }
            fileListView.ItemsSource = observableCollection;
        }

        int CompareTime(MoreEditShowInfo x, MoreEditShowInfo y)
        {
            // True sorts ascending by time, false descending.
            if (isTimeSort)
            {
                return x.time.CompareTo(y.time);
            }
            else
            {
                return y.time.CompareTo(x.time);
            }
        }

        int CompareName(MoreEditShowInfo x, MoreEditShowInfo y)
        {
            // Same direction rule as CompareTime, applied to each row's ShowStr.
            if (isTimeSort)
            {
                return x.ShowStr.CompareTo(y.ShowStr);
            }
            else
            {
                return y.ShowStr.CompareTo(x.ShowStr);
            }
        }


        private void RestClick(object sender, RoutedEventArgs e)
        {

            if (MessageBox.Show("重置后恢复默认, 更新全部内容!", "提示", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Deleting the saved config file and replacing the four maps resets every choice
                // to InitConfig's defaults. File.Exists is false for a null path, so this also
                // works before WindowLoaded sets jsonPath.
                if (File.Exists(jsonPath))
                {
                    File.Delete(jsonPath);
                }

                dirConfig = new Dictionary<string, bool?>();
                fileConfig = new Dictionary<string, bool?>();
                resDirConfig = new Dictionary<string, bool?>();
                resFileConfig = new Dictionary<string, bool?>();

                InitConfig();
                RushDirMes(textBox1.Text);
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {

            // Setting the input text raises InputTextChange, which saves the folder and builds the
            // flag maps before the listing below.
            this.textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev", "");
            this.textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalOut", "");
            string versions = Util.GetFolderPath(FolderName, "versions");
            if (!string.IsNullOrEmpty(versions))
            {
                VersionsLab.Content += "  上次版本号: " + versions;
            }

            // The handlers are attached once per window, so each stdout and stderr line reaches
            // the progress and error code.
            ReadStdOutput += ReadStdOutputAction;
            ReadErrOutput += ReadErrOutputAction;
            sign = Util.GoGotSign();
            sign2 = Util.GoGotSign2();
            // Show mode must be read before InitLoadAnim, which uses it to decide whether to build
            // the spinner.
            cbShowMod = Util.GetFolderPath("SetPath", "showMod");
            //设置密钥列表
            UpdateNewKey();
            InitLoadAnim();

            // Makes sure data_config exists under the input folder, since jsonPath points into it.
            Util.CheckDir(Path.Combine(textBox1.Text, "data_config"));
            jsonPath = Path.Combine(textBox1.Text, "data_config", "dev_zip_config.json");

            RushDirMes(textBox1.Text);
        }
    }
}
