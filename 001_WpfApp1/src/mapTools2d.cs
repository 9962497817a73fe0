/*
 * Packs folders of map images into texture atlases by running external tools from a background
 * worker, either for one folder or for a batch of map folders. A single run goes from
 * btnCommandClicked through title_packer.PackerTitle, which gives pngcount, then runProgress,
 * which starts bgWorker. DoWork_Handler runs CallPython.exe on each numbered subfolder and, when
 * ETC output is ticked, RunPngToEtc runs EtcTool and a compression pass.
 * RunWorkerCompleted_Handler then writes sceneAtlasSplitConfigs.txt and the merged file and, in
 * single mode, rewrites plist offsets through SplitAllPng. Batch mode chains RunTextChange,
 * text_change (the recommended count), RunTjCompleted_Handler and RunNext, once per list row. All
 * steps share state through fields such as input_path, output_path, name, realPath, pngcount,
 * tjCount, isSucceed and errorStr.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Windows.Controls;


namespace WpfApp1
{
    public partial class mapTools2d : Window
    {

        /// <summary>
        /// One row of the batch list. file_name, file_id and file_state raise PropertyChanged so
        /// the bound list view updates when RunTextChange, EnterBtnPutId or the completion handler
        /// change them.
        /// </summary>
        internal class FileListInfo : INotifyPropertyChanged
        {
            private string _id;
            private string _name;
            private string _file_state;

            private string _fullPath;
            public string file_name
            {
                get { return _name; }
                set { _name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("file_name")); }
            }
            public string file_id
            {
                get { return _id; }
                set { _id = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("file_id")); }
            }

            public string file_state
            {
                get { return _file_state; }
                set { _file_state = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("file_state")); }
            }

            /// <summary>
            /// Raises no change notification, because it is only read: RunTextChange takes the
            /// row's input folder from it, and ResetPngNameClick collects it.
            /// </summary>
            public string fullPath
            {
                get { return _fullPath; }
                set { _fullPath = value; }
            }
            /// <summary>
            /// Writes the backing fields directly, so building a row raises no PropertyChanged
            /// events.
            /// </summary>
            public FileListInfo(string name, string id, string file_state, string fullPath) { _name = name; _id = id; _file_state = file_state; _fullPath = fullPath; }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Replaced by a new instance before each pack run, in btnCommandClicked and RunNext. The
        /// handlers that runProgress attaches therefore belong to that one run.
        /// </summary>
        BackgroundWorker bgWorker = new BackgroundWorker();

        /// <summary>
        /// Runs TjWork_Handler to compute the recommended count. text_change replaces it each time,
        /// and RunTjCompleted_Handler may restart the same instance once it has finished.
        /// </summary>
        BackgroundWorker tjWorker = new BackgroundWorker();
        bool _isRun = true;
        public static string[] imageList;
        //引用资源
        private System.Windows.Forms.Timer _timerGetTime;
        private bool btn_command_enable = false;
        private string input_path;
        private string name;
        private string output_path;
        /// <summary>
        /// Count of numbered subfolders reported by PackerTitle. DoWork_Handler loops over indexes
        /// 0 to pngcount-1, and runProgress builds the progress maximum from it.
        /// </summary>
        private double pngcount = 0;
        /// <summary>
        /// Recommended number of images per atlas. TjWork_Handler sets it, a batch retry halves it,
        /// and SetProcedureState(false) writes it back into textbox_var.
        /// </summary>
        private int tjCount = 0;
        /// <summary>
        /// Set to true before each run and cleared by DoWork_Handler when CallPython reports
        /// pictureTooBig. The completion handler uses it to pick the failure path.
        /// </summary>
        private bool isSucceed = false;
        private const string FolderName = "mapTools";
        private const string tempStr = "temp";
        /// <summary>
        /// Output folder of the current map, built as output folder + lowercased type + "_" + id.
        /// For example Objects with id 12 gives ...\objects_12.
        /// </summary>
        private string realPath;
        private string usePath;
        /// <summary>
        /// Atlas name prefix chosen by selecChange ("obj", "tiles" or "smtiles"). It is joined with
        /// the map id to form name.
        /// </summary>
        string pack_name = "";//图片名字

        /// <summary>
        /// Folder that TjWork_Handler scans. It is textBox1 in single mode and the current row's
        /// folder in batch mode.
        /// </summary>
        string tjInPatn;//推荐数量的导入路径

        /// <summary>
        /// Last standard error text from an EtcTool or PngGzip call. A non-empty value makes the
        /// completion handler treat the run as failed.
        /// </summary>
        string errorStr;//错误文字

        /// <summary>
        /// EtcTool input files that wrote to standard error, one per line. Single mode lists them
        /// in its message box.
        /// </summary>
        public string errorPngName;//错误文件名

        /// <summary>
        /// Nullable copy of the ETC checkbox. Only an explicit true triples the progress maximum
        /// and runs RunPngToEtc.
        /// </summary>
        bool?   isChecked3;//是否勾选输出ETC1

        bool    isChecked2 = false;//透明黑点

        bool    isCheckedBig = false; //支持超大资源

        bool    isCbUseSplite = false;// 切割透明
        /// <summary>
        /// True in batch mode (btnPLClicked) and false in single mode (btnDGClicked). The start,
        /// completion, recommendation and rename paths all branch on it.
        /// </summary>
        bool    makeDir;

        /// <summary>
        /// Index of the batch row being processed. RunTextChange and the completion handler advance
        /// it, and it is reset to 0 when batch mode starts.
        /// </summary>
        int runIndex = 0;

        /// <summary>
        /// file_id of the current batch row. RunNext uses it in the output folder name and in the
        /// atlas name.
        /// </summary>
        string mapId;

        public event DelStdmapTools ReadStdOutput;

        /// <summary>
        /// Whether the explanation panel is shown. MouseDown toggles it.
        /// </summary>
        bool explainState = false;


        /// <summary>
        /// "Objects", "Tiles" or "SmTiles", set by selecChange. It is the top-level key in
        /// sceneAtlasSplitConfigs.txt and, lowercased, the start of the output folder name.
        /// </summary>
        string select_Name = "";

        /// <summary>
        /// Frame name mapped to source height, read from obj plists. SplitAllPng fills and reads it
        /// from parallel iterations, so it is a concurrent dictionary. btnCommandClicked creates a
        /// new one each time it is clicked.
        /// </summary>
        ConcurrentDictionary<string, int> sourceDic;
        /// <summary>
        /// Placements folder under the input, which holds the per-object offset .txt files used by
        /// GetNewOffset and counted by GetNeedFixOffset.
        /// </summary>
        string offsetDir;




        /// <summary>
        /// Number of failed attempts on the current batch row. RunTextChange resets it, and it caps
        /// the retries in the completion handler at two.
        /// </summary>
        int errorIndex = 0;

        /// <summary>
        /// Set when TjWork_Handler cannot read an image. RunTjCompleted_Handler then stops, and
        /// SetProcedureState clears it again.
        /// </summary>
        bool isError = false;//错误退出

        /// <summary>
        /// Number of plist frames given a non-zero new offset. ChangePlistOffset increments it with
        /// Interlocked because plists run in parallel, and SetProcedureState resets it.
        /// </summary>
        int offsetCount = 0;

        /// <summary>
        /// Restores the last input and output folders and the last mode from Util's saved values.
        /// The mode switch runs the batch or single view setup as if its button had been clicked.
        /// </summary>
        public mapTools2d()
        {
            InitializeComponent();
            AddToolTip();
            Title += Util.GetWebsiteStr();
            // An empty list until batch mode finds the import folder, so the start, rename and id
            // handlers have a list to walk.
            fileinfo_list.ItemsSource = new ObservableCollection<FileListInfo>();
            //设置输入路径路径
            textBox1.Text = Util.GetFolderPath(FolderName, "input");//设置输入路径路径
            textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalOut");//设置输出路径
            string mode = Util.GetFolderPath(FolderName,"mode");
            // The value "1" saved by btnPLClicked reopens batch mode. Any other value, including
            // the "2" saved by btnDGClicked, opens single mode.
            if (mode == "1")
            {
                btnPLClicked(null,null);
            }else
            {
                btnDGClicked(null,null);
            }
        }

        

        /// <summary>
        /// The split tooltip says more images can be packed. The big-resource tooltip warns that
        /// atlases reach 4096x4096.
        /// </summary>
        private void AddToolTip()
        {
            cbUseSplite.ToolTip = "选择后可以填入更多图片数量";
            cbMesBig.ToolTip = "打包图片最大为4096X4096!\n注意:谨慎使用打包资源大图不能过多!";
        }

        /// <summary>
        /// CancelAsync only requests a stop. The loops in DoWork_Handler and RunPngToEtc see it at
        /// their next iteration, so tools already running finish first.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e)
        {
            if (bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }

            if (Util.mainScene != null) Util.mainScene.Show();
        }
        /// <summary>
        /// Opens the help video through the shell's default handler.
        /// </summary>
        private void Helpclick(object sender, EventArgs e)
        {
            Process.Start("http://video-help.example:9999/shipin/dtgjjs.mp4");
        }

        /// <summary>
        /// 打开文件夹按钮
        /// </summary>
        public string GetButton_Click(string input_dir)
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            string foldPath = input_dir;
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = input_dir;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foldPath = dialog.SelectedPath;
            }
            return foldPath;
        }

        /// <summary>
        /// A click toggles the explanation panel. Showing picks explan in batch mode and explan2 in
        /// single mode, and hiding always hides both.
        /// </summary>
        private void MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
            if (explainState)
            {
                explan.Visibility = Visibility.Hidden;
                explan2.Visibility = Visibility.Hidden;
                explainState = false;
            }
            else
            {
                if (makeDir)
                {
                    explan.Visibility = Visibility.Visible;
                }
                else
                {
                    explan2.Visibility = Visibility.Visible;
                }
                explainState = true;
            }
        }

        /*
		 * 功能:获取磁盘，自定义盘符
		 */

        public List<string> listDisk()
        {
            List<string> listDisk = new List<string>();
            String[] strDiskArray = new String[] { "D:\\", "E:\\", "F:\\", "G:\\", "H:\\",
                "I:\\\\","J:\\\\", "K:\\\\", "L:\\\\","M:\\\\","N:\\\\","O:\\\\","P:\\\\","Q:\\\\",
                "R:\\\\","S:\\\\","T:\\\\","U:\\\\","V:\\\\","W:\\\\","X:\\\\","Y:\\\\","Z:\\\\","A:\\\\","B:\\\\"};
            foreach (var item in strDiskArray)
            {
                if (Directory.Exists(item))
                {
                    listDisk.Add(item);
                }
            }
            return listDisk;
        }

        /*
		 * 功能:递归查询含有指定文件夹名称的路径并保存到集合中返回
		 */
        public List<string> SearchDirFile(string type)
        {
            SortedList keyValuePairs = new SortedList();
            keyValuePairs.Add("Objects", @"mod_fgcq\stab\scene\objects");
            keyValuePairs.Add("SmTiles", @"mod_fgcq\stab\scene\smtiles");
            keyValuePairs.Add("Tiles", @"mod_fgcq\stab\scene\tiles");

            ICollection key = keyValuePairs.Values;

            List<string> strDiskArrary = listDisk();
            if (keyValuePairs.ContainsKey(type))
            {
                foreach (string k in key)
                {
                    // The values loop only matches the single entry for the requested type, so the
                    // drive scan runs once.
                    if (keyValuePairs[type].ToString() == k)
                    {
                        foreach (string item in strDiskArrary)
                        {
                            var theFolder = new DirectoryInfo(item);
                            string[] dirs = Directory.GetDirectories(item);
                            foreach (string dir in dirs)
                            {
                                if ((new FileInfo(dir).Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && (new FileInfo(dir).Attributes & FileAttributes.System) != FileAttributes.System)
                                {
                                    MyData myData = new MyData(dir, k);
                                    Thread thd = new Thread(new
                                        ThreadStart(myData.threadMethod));
                                    thd.Start();
                                    thd.Join();
                                }
                            }
                        }
                    }

                }
                Console.WriteLine("所有的线程结束");
            }
            return MyData.pathlist;
        }
        /// <summary>
        /// Builds the map prefix from the input folder name: the digits become the number and the
        /// rest the base. "Objects" maps to "obj" and other bases are lowercased, with 1 used when
        /// there are no digits. For example "Tiles12" gives "tiles12_" and "Objects" gives "obj1_".
        /// </summary>
        private void getPreFixName()
        {
            string fileName = Path.GetFileName(textBox1.Text);
            //获取不带后缀的文件名
            string fileNameOnly = Path.GetFileNameWithoutExtension(textBox1.Text);
            string str = Regex.Replace(fileNameOnly, @"\d", "");
            // Removing every non-digit run keeps only the digits. For example "Ti1les2" gives
            // "12".
            string str2 = Regex.Replace(fileNameOnly, @"[^\d]*", "");
            if (str == "Objects")
            {
                if (str2 == "")
                {

                    textBox3.Text = "obj1" + "_";
                }
                else
                {
                    textBox3.Text = "obj" + str2 + "_";
                }


            }
            else
            {
                if (str2 == "")
                {
                    textBox3.Text = str.ToLower() + "1" + "_";
                }
                else
                {
                    textBox3.Text = str.ToLower() + str2 + "_";
                }

            }




        }

        /// <summary>
        /// Setting textBox1 fires input_text_change, which rebuilds the batch list when batch mode
        /// is on.
        /// </summary>
        private void btnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            comboBox1.Items.Clear();
            textBox1.Text = GetButton_Click(textBox1.Text);   
        }

        /// <summary>
        /// Also called with null arguments by btnPLClicked. In batch mode each direct subfolder of
        /// the input becomes one list row.
        /// </summary>
        private void input_text_change(object sender, TextChangedEventArgs e)
        {
            LableTuiJian.Content = "一张大图需要打包多少张碎图 可以点击推荐";
             if (!string.IsNullOrEmpty(textBox1.Text) && Directory.Exists(textBox1.Text) && makeDir)
            {
                DirectoryInfo folder = new DirectoryInfo(textBox1.Text);
                DirectoryInfo[] dics = folder.GetDirectories();
               
                AddFileList(dics);


            }
        }

        /// <summary>
        /// Replaces the ItemsSource with a new collection, so ids and states typed on the earlier
        /// rows are dropped.
        /// </summary>
        private void AddFileList(DirectoryInfo[] mapDirPath)
        {
            ObservableCollection<FileListInfo> bookList = new ObservableCollection<FileListInfo>();
            foreach (DirectoryInfo file in mapDirPath)
            {
                bookList.Add(new FileListInfo(file.Name, "", "", fullPath: file.FullName));
            }

            fileinfo_list.ItemsSource = bookList;
        }

        /// <summary>
        /// Batch mode hands off to the row chain at once. Single mode checks the map number and the
        /// count, then prepares the output folder, options and atlas name before packing.
        /// </summary>
        private void btnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (textBox2.Text.Length == 0|| textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！", "提示");
                return;
            }


            btn_command_enable = false;//按钮无法多次点击
            if (btn_command_enable)
            {
                return;
            }
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
            // A fresh dictionary for each run, so source heights from an earlier run are not
            // reused for offsets.
            sourceDic = new ConcurrentDictionary<string, int>();

            if (makeDir)
            {
                // Batch processing starts from the first row. RunTextChange skips rows without an
                // id.
                runIndex = 0;
                RunTextChange();
                return;
            }

            if (textBox3.Text.Length == 0)
            {
                MessageBox.Show("请输入地图编号！", "提示");
                return;
            }

         
            if (textbox_var.Text.Length == 0)
            {
                MessageBox.Show("请输入打包图片数量 可以使用推荐！", "提示");
                return;
            }

            // A recommended count of 0 comes from TjWork_Handler when a single image already fills
            // the size budget, so nothing could be packed.
            if (textbox_var.Text == "0")
            {
                MessageBox.Show("图片尺寸太大无法导出！", "提示");
                return;
            }

            Util.SetDirNameBits(textBox1.Text);
                Util.BmpToPng(textBox1.Text);
            // For example output D:\out, Objects and map number 3 give D:\out\objects_3.
            realPath = Path.Combine(textBox2.Text, select_Name.ToLower()+ "_" + textBox3.Text);
            offsetDir = Path.Combine(textBox1.Text, "Placements");
            usePath = realPath;
            isChecked3 = cbMes3.IsChecked;
            isChecked2 = cbMes2.IsChecked == true;
            isCheckedBig = cbMesBig.IsChecked == true;
            isCbUseSplite = false;

            // Transparent splitting is only applied to Objects, the first combo entry. Tiles and
            // SmTiles always pack without it.
            if (combobox.SelectedIndex == 0)
            {
                isCbUseSplite = cbUseSplite.IsChecked==true;
            }
            


            try
            {
                isSucceed = true;
                errorStr = string.Empty;
                errorPngName = string.Empty;
                // Pauses the UI thread for a second, then lets pending window messages run before
                // the synchronous PackerTitle call.
                Thread.Sleep(1000);
                System.Windows.Forms.Application.DoEvents();
                btn_command_enable = true;// 可以继续点击按钮
                input_path = textBox1.Text;
                output_path = usePath;
                title_packer tp = new title_packer();
                name = pack_name + textBox3.Text + "_";
                string count = textbox_var.Text;
                // If the count is not numeric, TryParse leaves tjCount at 0.
                Int32.TryParse(count, out tjCount);
                pngcount = 0;
                bgWorker = new BackgroundWorker();
                // PackerTitle runs on the UI thread. DoWork_Handler later expects subfolders named
                // 0 to pngcount-1 under input_path.
                string result = tp.PackerTitle(input_path, output_path, name, count, out pngcount, isChecked2, isCbUseSplite);
                Console.WriteLine("result ===== " + result);
                btn_command.Visibility = Visibility.Hidden;
                double pack_count = pngcount;
                if (isChecked3 == true)
                {
                    // With ETC output on, RunPngToEtc keeps reporting progress after the packing
                    // pass, so the maximum is tripled. ProgressChanged_Handler caps the shown
                    // percentage at 100.
                    pack_count = pngcount*3;
                }
                
                runProgress(pack_count);
                
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// 进度条方法
        /// </summary>
        /// <param name="pack_count">文件数量</param>
        public void runProgress(double pack_count)
        {
            int new_pack_count = (int)pack_count ;
            progressBar.Maximum = new_pack_count;
            LabelProgress.Visibility = Visibility.Visible;
            LabelProgress.Content = "0%";

           
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;

            bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);

            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// ProgressPercentage carries a running file count, not a percentage. The bar takes the
        /// count directly and the label turns it into a percentage capped at 100. For example a
        /// count of 7 with a maximum of 30 shows 23.33%.
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar.Value = args.ProgressPercentage;

            double value =  (args.ProgressPercentage * 100) / progressBar.Maximum;
            value = Math.Round(value, 2);
            value = value > 100 ? 100 : value;
            LabelProgress.Content = value.ToString() + "%";
        }


        /// <summary>
        /// Returns false when the name contains any of the listed path or wildcard characters, and
        /// true otherwise.
        /// </summary>
        public bool IsValidFileName(string fileName)
        {
            char[] chArrayIf = { '\\', '/', ':', '*', '?', '\"', '<', '>' };
            bool returnString = true;
            if (fileName.IndexOfAny(chArrayIf) > (-1))
            {
                returnString = false;
            }
            return returnString;
        }


        /// <summary>
        /// 拼接JSON字符串
        /// </summary>
        private string GetPythonArgs(string cName,string packPath, string outStr)
        {
            Util.setBlank(ref packPath);
            Util.setBlank(ref outStr);
            string nameStr = "Packer";
          
            //拼接参数
            string pyArgs = "";
            string Str = "0#0#0";
            if (isCheckedBig)
            {
                Str = "0#0#0#0#1";
            }
            pyArgs = "function&&" + nameStr + "&&" + cName + "&&" + packPath + "&&" + outStr + "&&" + Str;

            return pyArgs;
        }


        /*
         * 这个无法抛出异常
                       DoWork=》RunWorkerCompleted   DoWork早于RunWorkerCompleted
                       但是ProgressChanged是与线程异步运行
         */
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {

            BackgroundWorker worker = sender as BackgroundWorker;
            int file_num = 0;
            string root_path = Environment.CurrentDirectory;
            Parallel.For(0, (int)pngcount,
            new ParallelOptions() { MaxDegreeOfParallelism = 4 },
            (dir_idx, state) =>
            {
                // The cancel check runs at the start of each index. Tools already started are left
                // to finish.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;//设置捕获参数
                    state.Stop();//Parallel停止执行
                    return;//退出循环
                }

                string MdicInPath = Path.Combine(input_path, dir_idx.ToString());
                if (Directory.GetFiles(MdicInPath).Length != 0)
                {
                    // Whitespace is stripped from the atlas name. For example name "obj3_" and
                    // index 0 give "obj3_0".
                    string cName = System.Text.RegularExpressions.Regex.Replace(name + dir_idx.ToString(), @"\s", "");
                    string pyArgs = GetPythonArgs(cName, MdicInPath, output_path);

                    /*运行ttp*/
                    Process exep = new Process();
                    // The tool is resolved under the process's current directory, not the
                    // executable's folder.
                    exep.StartInfo.FileName = Path.Combine(root_path, "tools", "CallPython.exe");
                    exep.StartInfo.Arguments = pyArgs;
                    Console.WriteLine("exep.StartInfo.Arguments === " + exep.StartInfo.Arguments);
                    exep.StartInfo.CreateNoWindow = true;//静默打开
                    exep.StartInfo.UseShellExecute = false;
                    exep.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息 
                    exep.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息 
                    exep.StartInfo.RedirectStandardError = true;//重定向标准错误输出    
                    exep.Start();
                    exep.BeginErrorReadLine();

                    // Standard error is drained as it comes and standard output is read to the end
                    // before WaitForExit, so neither full pipe can stall the tool.
                    string resultString = exep.StandardOutput.ReadToEnd();
                    Console.WriteLine("resultString ==== " + resultString);

                    // 加密 纹理太大的提示
                    if (resultString.Contains("pictureTooBig"))
                    {
                        string outPath = Path.Combine(output_path, "too_bigger_textures");
                        Util.CheckDir(outPath);

                        //加密的数据反馈
                        var slots = Directory.GetFiles(MdicInPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png"));
                        foreach (string file in slots)
                        {

                            // Keeps everything after the first underscore. For example
                            // "obj3_000012.png" gives "000012.png", and a name without an
                            // underscore is skipped.
                            Regex regex = new Regex(@"[^_]+_(.+)", RegexOptions.IgnoreCase);
                            Match matches = regex.Match(Path.GetFileName(file));
                            string file_name = matches.Groups[1].Value;
                            if (!string.IsNullOrEmpty(file_name))
                            {
                                string new_path = Path.Combine(outPath, file_name);
                                File.Copy(file, new_path);
                            }
                        }
                        //成功改为失败
                        isSucceed = false;
                    }
                    exep.WaitForExit();
                    exep.Close();
                }


                // The numbered input subfolder is deleted whether or not it was packed, so
                // input_path only keeps what was not split into these subfolders.
                if (Directory.Exists(MdicInPath))
                {
                    Directory.Delete(MdicInPath, true);
                }
                // The counter is shared across the parallel iterations and only feeds the progress
                // display.
                worker.ReportProgress(++file_num);//在这个线程以异步的方式反馈进度

            });

            // The black-dot fix runs once on the whole output folder after every atlas is packed.
            if (isChecked2)
            {
                //处理多余的黑点
                Util.SetPngBlack(usePath);
            }

            if (isChecked3 == true)
            {
                // Passes the running count so the ETC pass continues the same progress numbering.
                RunPngToEtc( sender,  args, file_num);
            }

           


        }


        /// <summary>
        /// Works in two passes over realPath. First EtcTool converts each top-level PNG into
        /// outCaChe under the same file name. Then each PNG in outCaChe goes to the PngGzip
        /// function, with the matching path in realPath as the target. Both passes run four at a
        /// time and stop early when cancelled. The completion handler deletes outCaChe afterwards.
        /// </summary>
        private void RunPngToEtc(object sender, DoWorkEventArgs args,int file_num)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            string root_path = Environment.CurrentDirectory;
            Debug.WriteLine("realPath ======================= " + realPath);
            CancellationTokenSource cts = new CancellationTokenSource();
            var token = cts.Token;
            string paramsStr = " -format RGBA8 -errormetric rgba -j 10 -effort 0 -output ";
            string outName = Path.GetFileNameWithoutExtension(realPath);
            Debug.WriteLine("=========================== outName " + outName);
            string outPath2 = Path.Combine(realPath, "outCaChe");
            var files = Directory.GetFiles(realPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png"));
            List<string> dataPath = new List<string>();
            int MaxNumPath = 0;
            foreach (string @file in files)
            {
                MaxNumPath++;
                dataPath.Add(@file);
            }
            Debug.WriteLine("=================== MaxNumPath =============== " + MaxNumPath);

            Parallel.ForEach(dataPath,
            new ParallelOptions() { MaxDegreeOfParallelism = 4, CancellationToken = token },
             (@file, state) =>
            {
                // Splitting on realPath leaves the part after it. For example
                // D:\out\objects_3\obj3_0.png gives \obj3_0.png, which is then put under outCaChe.
                string[] filesStrs = @file.Split(new string[] { realPath }, StringSplitOptions.RemoveEmptyEntries);
                if (filesStrs[0] == string.Empty)
                {
                    return;//退出循环
                }
                string fileRelPath = outPath2 + filesStrs[0];

                if (worker.CancellationPending)
                {
                    args.Cancel = true;//设置捕获参数
                    state.Stop();//Parallel停止执行                                
                    return;//退出循环
                }
                Process exep = new Process
                {
                    StartInfo =
                    {
                        FileName = Path.Combine(root_path, "tools", "EtcTool.exe"),
                        Arguments = paramsStr + "\"" + fileRelPath + "\" \"" + @file + "\"",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardInput = true,//接受来自调用程序的输入信息 
                        RedirectStandardOutput = true,//由调用程序获取输出信息 
                        RedirectStandardError = true,//重定向标准错误输出 
                    }
                };
                exep.Start();
                // Standard output is read alongside, so a full output pipe cannot stall EtcTool.
                var outputTask = exep.StandardOutput.ReadToEndAsync();
                string errorString = exep.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(errorString))
                {
                    // Any standard error text from EtcTool counts as a failure for this PNG and
                    // records its path for the single-mode message.
                    errorStr = errorString;
                    errorPngName += @file + "\n";
                }
                string resultString = outputTask.Result;
               
               
                exep.WaitForExit();
                exep.Close();

                worker.ReportProgress(++file_num);
            });

            //根据扩展名
            Parallel.ForEach(Directory.GetFiles(outPath2, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.EndsWith(".png") || s.EndsWith(".PNG")),
           new ParallelOptions() { MaxDegreeOfParallelism = 4, CancellationToken = token },
            (file2, state) =>
           {
               // Splitting on "objects_3\outCaChe", for example, leaves the file part at index 1,
               // such as \obj3_0.png. This is appended to realPath to give the matching output
               // path.
               string[] filesStrs = file2.Split(new string[] { Path.Combine(outName, "outCaChe") }, StringSplitOptions.RemoveEmptyEntries);
               if (filesStrs[1] == string.Empty)
               {
                   return;//退出循环
               }
               // 相对路径
               string outPath = realPath + filesStrs[1];
               if (worker.CancellationPending)
               {
                   args.Cancel = true;//设置捕获参数
                   state.Stop();//Parallel停止执行                                
                   return;//退出循环
               }
               /*拼接参数*/
               string pyArgs = GetPythonArgs(file2, outPath);
               Process exep = new Process
               {
                   StartInfo =
                    {
                        FileName = Path.Combine(root_path, "tools", "CallPython.exe"),
                        Arguments = pyArgs,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardInput = true,//接受来自调用程序的输入信息 
                        RedirectStandardOutput = true,//由调用程序获取输出信息 
                        RedirectStandardError = true,//重定向标准错误输出 
                    }
               };
               exep.Start();
               var outputTask = exep.StandardOutput.ReadToEndAsync();
               string errorString = exep.StandardError.ReadToEnd();
               if (!string.IsNullOrEmpty(errorString))
               {
                   // Standard error from the compression call marks the run failed through
                   // errorStr, but it adds no name to errorPngName.
                   errorStr = errorString;
               }
               string resultString = outputTask.Result;

               exep.WaitForExit();
               exep.Close();

               worker.ReportProgress(++file_num);
           }
          );
           
        }

        /// <summary>
        /// Builds the CallPython argument string for the PngGzip function as
        /// function&amp;&amp;PngGzip&amp;&amp;file&amp;&amp;relOutPath, after both paths go through
        /// Util.setBlank.
        /// </summary>
        private string GetPythonArgs(string file, string relOutPath)
        {
            Util.setBlank(ref file);
            Util.setBlank(ref relOutPath);
            string nameStr = "PngGzip";
            //拼接参数
            //拼接参数
            string pyArgs = "";
            pyArgs = "function&&" + nameStr + "&&" + file + "&&" + relOutPath;

            return pyArgs;
        }



        /// <summary>
        /// A worker exception is shown first and ends the run in either mode. In batch mode, any
        /// other failure retries or moves to the next row. A success saves the counts, removes
        /// outCaChe, marks the row and moves on. Every batch branch returns before the shared
        /// cleanup at the end. In single mode the first matching message wins: cancelled, then too
        /// big, then EtcTool errors, then success.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            bgWorker.CancelAsync();
            btn_command.Visibility = Visibility.Visible;//转为可見

            btn_command_enable = false;
            // Resets the progress and offsetCount and writes tjCount into textbox_var. This must
            // happen before SplitAllPng, which counts changed offsets afresh for GetNeedFixOffset.
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            if (makeDir)
            {
                // A failed row is retried at half the count only while the count is above 10, and
                // at most twice. For example 40 becomes 20 on the first failure and 10 on the
                // second, and a third failure moves to the next row.
                if (!isSucceed || !string.IsNullOrEmpty(errorStr))
                {
                    (fileinfo_list.Items.GetItemAt(runIndex) as FileListInfo).file_state = "失败";

                    errorIndex++;
                    if (tjCount > 10 && errorIndex <= 2)
                    {
                        tjCount /= 2;
                        // RunNext reads the count from textbox_var, so the halved value must be
                        // written there before retrying.
                        textbox_var.Text = tjCount.ToString();
                        RunNext();
                        return;
                    }
                    else
                    {
                        runIndex++;
                        RunTextChange();
                        return;
                    }

                }

                // Records this row's count in its own config, then rebuilds the merged file across
                // all output folders.
                saveMapNum(textbox_var.Text, select_Name);
                saveAllMapNum();

                string outPath = Path.Combine(realPath, "outCaChe");

                if (Directory.Exists(outPath))
                {
                    Directory.Delete(outPath, true);
                }

                (fileinfo_list.Items.GetItemAt(runIndex) as FileListInfo).file_state = "成功";
                runIndex++;
                RunTextChange();
                return;
            }
            else
            {
                if (args.Cancelled)
                {
                    MessageBox.Show("后台任务已经被取消。", "消息");
                }
                else if (!isSucceed)
                {
                    MessageBox.Show("图片过大\n问题图片在导出目录下too_bigger_textures文件夹中\n推荐勾选切割透明或打包图片数量取一半", "执行失败");
                }
                else if (!String.IsNullOrEmpty(errorStr))
                {
                    MessageBox.Show("部分图片已加密无法压缩\n" + errorPngName, "消息");
                }
                else
                {
                    // Only single mode post-processes the plists and checks the offset ratio.
                    // Batch rows stop after saving the counts.
                    saveMapNum(textbox_var.Text, select_Name);
                    saveAllMapNum();
                    SplitAllPng();
                    string myStr = "已生成sceneAtlasSplitConfigs.txt\r\n已生成sceneAtlasSplitConfigs合并.txt\r\n";
                    string needStr = GetNeedFixOffset();
                    if (Directory.Exists(output_path))
                    {
                        Process.Start(output_path);
                    }
                    if (string.IsNullOrEmpty(needStr))
                    {
                        MessageBox.Show(myStr, "完成");
                    }
                    else
                    {
                        MessageBox.Show(needStr, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }
            }
            // Reached only by single-mode runs without a worker exception, after any of the four
            // messages.
            string outPath2 = Path.Combine(realPath, "outCaChe");

            if (Directory.Exists(outPath2))
            {
                Directory.Delete(outPath2, true);
            }
        }


        /// <summary>
        /// Reads the plist frame dictionary, whose children alternate between a frame-name key and
        /// a frame dict. For each frame it stores the height from sourceSize, so "{120,300}"
        /// records 300. Files whose name lacks "obj" are skipped, and any load or parse exception
        /// leaves the dictionary as it was.
        /// </summary>
        private void InitPlistSourceSize(string plistPath)
        {
            if (!Path.GetFileName(plistPath).Contains("obj"))
                return;

            try
            {
                XElement root = XDocument.Load(plistPath).Root;
                XElement dictRoot = root.Element("dict");
                XElement framesKey = dictRoot.Element("key");
                XElement frames = dictRoot.Element("dict");
                var objects = frames.Elements();
                int keyIndex = 0;
                string png = string.Empty;
                foreach (var item in objects)
                {
                    // Even positions hold the frame name key, and odd positions hold that frame's
                    // property dict.
                    if (keyIndex % 2 == 0)
                    {
                        png = item.Value;
                    }
                    else
                    {
                        string keyStr = string.Empty;
                        foreach (var e in item.Elements())
                        {
                            // keyStr holds the previous element's text, so this matches the value
                            // that follows the sourceSize key.
                            if (keyStr == "sourceSize")
                            {
                                string[] ofs = e.Value.Replace("{", "").Replace("}", "").Split(',');
                                int x, y;
                                if (int.TryParse(ofs[0], out x) && int.TryParse(ofs[1], out y))
                                {
                                    sourceDic[png] = y;
                                }
                            }
                            keyStr = e.Value;
                        }
                    }
                    keyIndex++;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rewrites the offset of each obj frame with a known source height to the value from
        /// GetNewOffset, then saves the plist in place. It does nothing unless the Placements
        /// folder exists, and exceptions leave the file unsaved.
        /// </summary>
        private void ChangePlistOffset(string plistPath)
        {
            if (!Directory.Exists(offsetDir))
                return;

            if (!Path.GetFileName(plistPath).Contains("obj"))
                return;

            try
            {
                XElement root = XDocument.Load(plistPath).Root;
                XElement dictRoot = root.Element("dict");
                XElement framesKey = dictRoot.Element("key");
                XElement frames = dictRoot.Element("dict");
                var objects = frames.Elements();
                int keyIndex = 0;
                string pngName = string.Empty;
                foreach (var item in objects)
                {
                    if (keyIndex % 2 == 0)
                    {
                        pngName = item.Value;
                    }
                    else
                    {
                        string keyStr = string.Empty;
                        foreach (var e in item.Elements())
                        {
                            int sourceHeight;
                            if (keyStr == "offset" && sourceDic.TryGetValue(pngName, out sourceHeight))
                            {
                                string[] ofs = e.Value.Replace("{", "").Replace("}", "").Split(',');

                                // SplitAllPng runs InitPlistSourceSize on the same file just
                                // before this call, so this plist's heights are already in
                                // sourceDic.
                                string newOffset = GetNewOffset(pngName, sourceHeight);
                                //偏移计数，用于计算是否在执行完成后提示用户
                                if (newOffset != "{0,0}")
                                {
                                    Interlocked.Increment(ref offsetCount);
                                }
                                if (!string.IsNullOrEmpty(newOffset))
                                {
                                    e.Value = newOffset;
                                }
                            }
                            keyStr = e.Value;
                        }
                    }
                    keyIndex++;
                }
                root.Save(plistPath);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Warns when more than 30% of the placement files gave a changed offset. For example 4
        /// changed frames against 10 .txt files gives 0.4 and shows the warning.
        /// </summary>
        private string GetNeedFixOffset()
        {
            if (!Directory.Exists(offsetDir))
                return "";

            int allc = Directory.GetFiles(offsetDir, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".txt")).Count();
            double result = offsetCount / (double)allc;
            if (result > 0.3)
            {
                return "资源打包已完成！\r\n检测到资源可能存在偏移问题，推荐放入dev中使用地图特效偏移修复再使用！";
            }
            return "";

        }

        /// <summary>
        /// Takes the part after "obj&lt;digits&gt;_" in the frame name as the placement file name.
        /// For example "obj3_000012.png" gives "000012", because \w stops at the dot. It reads x
        /// and y from the first two CRLF-separated lines of that file. The new offset is {x-2,
        /// -sourceHeight-y+98}, so x=10, y=20 and height 300 give {8,-222}. A missing file, bad
        /// numbers or x=y=0 give {0,0}.
        /// </summary>
        private string GetNewOffset(string pngName, int sourceHeight)
        {
            Regex regex = new Regex(@"obj\d+_(\w+)", RegexOptions.IgnoreCase);
            Match matches = regex.Match(pngName);
            string cfgName = matches.Groups[1].Value;
            if (!string.IsNullOrEmpty(cfgName))
            {
                string path = Path.Combine(offsetDir, cfgName + ".txt");
                if (File.Exists(path))
                {
                    string[] lines = File.ReadAllText(path, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    int x, y;
                    if (lines.Length >= 2 && int.TryParse(lines[0], out x) && int.TryParse(lines[1], out y))
                    {
                        if (x != 0 || y != 0)
                        {
                            //原有偏移量以y轴底部为对称点
                            int newX = x - 2;
                            int newY = -sourceHeight - y + 98;
                            return string.Format("{{{0},{1}}}", newX, newY);
                        }
                    }
                }
            }
            return "{0,0}";
        }

        /// <summary>
        /// Nested JSON objects come back as Dictionary&lt;string, object&gt;, which the casts in
        /// saveAllMapNum and saveMapNum rely on. A parse failure is rethrown as a plain Exception
        /// with the same message.
        /// </summary>
        private Dictionary<string, object> JsonToDictionary(string jsonData)
        {
            //实例化JavaScriptSerializer类的新实例  
            JavaScriptSerializer jss = new JavaScriptSerializer();
            try
            {
                //将指定的 JSON 字符串转换为 Dictionary<string, object> 类型的对象  
                return jss.Deserialize<Dictionary<string, object>>(jsonData);

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Merges the sceneAtlasSplitConfigs.txt of every output subfolder whose name contains
        /// objects_, tiles_ or smtiles_ into one file beside realPath. Entries under the same type
        /// key combine, and a repeated map id keeps the value read last. For example
        /// {"Objects":{"3":40}} and {"Objects":{"5":20}} merge into {"Objects":{"3":40,"5":20}}.
        /// </summary>
        public void saveAllMapNum()
        {
            // map OR hmap
            
            // 我们取地图下面所有已经打包的file名称,把png数量插入
            string[] directoryStr = Directory.GetDirectories(textBox2.Text);

            Dictionary<string, object> dic = new Dictionary<string, object>();

            foreach (var dirOutFile in directoryStr)
            {
                string fileName = Path.GetFileName(dirOutFile);

                if (fileName.Contains("objects_") || fileName.Contains("tiles_") || fileName.Contains("smtiles_"))
                {
                    string initFilePath = Path.Combine(dirOutFile, "sceneAtlasSplitConfigs.txt");
                    if (File.Exists(initFilePath))
                    {
                        var jsonPath = File.OpenText(initFilePath);
                        string jsonStr = jsonPath.ReadToEnd();
                        var dictionary = JsonToDictionary(jsonStr);
                        jsonPath.Close();
                        foreach (KeyValuePair<string, object> kvp in dictionary)
                        {
                            // The first file that has a type adds its inner dictionary object
                            // itself, and later files with the same type add their entries into
                            // that object.
                            if (dic.TryGetValue(kvp.Key, out var keyValue))
                            {
                                var newDic = (Dictionary<string, object>)kvp.Value;
                                var setDic = (Dictionary<string, object>)keyValue;
                                
                                foreach (KeyValuePair<string, object> newKvp in newDic)
                                {
                                    if (setDic.ContainsKey(newKvp.Key))
                                    {
                                        setDic.Remove(newKvp.Key);
                                    }
                                    setDic.Add(newKvp.Key, newKvp.Value);
                                }
                            }else
                            {
                                dic.Add(kvp.Key, kvp.Value);
                            }
                            
                        }
                    }
                }

            }
            // FileMode.Create replaces any earlier merged file, so the output reflects only the
            // configs found now.
            FileStream fs = new FileStream(Path.Combine(Path.GetDirectoryName(realPath), "sceneAtlasSplitConfigs合并.txt"), FileMode.Create);
            StreamWriter sr = new StreamWriter(fs);
            string conStr = JsonConvert.SerializeObject(dic, Formatting.Indented);
            // 将信息写入ini 配置文件
            sr.WriteLine(conStr);
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Records num under the type key and the map id in realPath's sceneAtlasSplitConfigs.txt,
        /// keeping other entries. The id is the digits of name, so "obj12_" gives "12". A count of
        /// 0 is saved as 1. A non-numeric count or unreadable JSON throws, is caught, and leaves
        /// the file unwritten.
        /// </summary>
        public void saveMapNum(string num, string type)
        {
            // map OR hmap
            // 我们取地图下面所有已经打包的file名称,把png数量插入
            try
            {
                string myName = Regex.Replace(name, @"[^\d]*", "");
                string initFilePath = Path.Combine(realPath, "sceneAtlasSplitConfigs.txt");
                //没有则创建
                Dictionary<string, object> dic = new Dictionary<string, object>();
                if (File.Exists(initFilePath))
                {
                    var jsonPath = File.OpenText(initFilePath);
                    string jsonStr = jsonPath.ReadToEnd();
                    dic = JsonToDictionary(jsonStr);
                    jsonPath.Close();
                    if (!dic.ContainsKey(type)) dic.Add(type, new Dictionary<string, object>());
                }
                else
                {
                    dic.Add(type, new Dictionary<string, object>());
                }
                if (dic.ContainsKey(type))
                {
                    foreach (KeyValuePair<string, object> kvp in dic)
                    {
                        if (kvp.Key == type)
                        {
                            var setDic = (Dictionary<string, object>)kvp.Value;
                            if (setDic.ContainsKey(myName))
                            {
                                setDic.Remove(myName);
                            }
                            // Removing the key first lets a rerun of the same map replace its
                            // earlier count.
                            setDic.Add(myName, Math.Max(Int32.Parse(num), 1));
                        }

                    }


                    FileStream fs = new FileStream(initFilePath, FileMode.Create);
                    StreamWriter sr = new StreamWriter(fs);
                    var conStr = JsonConvert.SerializeObject(dic, Formatting.Indented);
                    // 将信息写入ini 配置文件
                    sr.WriteLine(conStr);
                    sr.Close();
                    fs.Close();
                }
                else
                {
                    Debug.Assert(false, "不存在类型ID", "不存在类型");
                }

            }catch(Exception)
            {

            }
           

        }

        /// <summary>
        /// 工具退出方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }
            //结束进程,终止程序进程

            Process[] myCurProcess = Process.GetProcesses();//获得进程数组

            for (int i = 1; i <= myCurProcess.Length - 1; i++)
            {
                if (myCurProcess[i].ProcessName == "TexturePacker" || myCurProcess[i].ProcessName == "cmd" || myCurProcess[i].ProcessName == "Packer")
                {
                    myCurProcess[i].Kill();
                }
            }
            MainWindow main = new MainWindow();
            main.Left = this.Left + (this.Width - main.Width) / 2;
            main.Top = this.Top + (this.Height - main.Height) / 2;
            main.Show();
        }


        /// <summary>
        /// Lets the user pick the output folder, keeping the old path on cancel.
        /// </summary>
        private void btnOutFileClicked(object sender, RoutedEventArgs e)
        {
            textBox2.Text = GetButton_Click(textBox2.Text);
        }

        /// <summary>
        /// One directory scan for SearchDirFile: d1 is the folder to start below, and d2 is the
        /// path fragment to look for.
        /// </summary>
        private class MyData
        {
            // 修改默认Directory数据源
            public static readonly List<string> pathlist = new List<string>();

            private readonly string d1;
            private readonly string d2;
            public MyData(string path, string src)
            {
                d1 = path;
                d2 = src;
            }
            /*
             * 功能:查询含有指定名称的路径并保存到集合中
             */
            public static void getDirectory(string path, string src)
            {
                var theFolder = new DirectoryInfo(path);
                string[] dirs = Directory.GetDirectories(path);
                foreach (string dir in dirs)
                {
                    if ((new FileInfo(dir).Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && (new FileInfo(dir).Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        if (dir.Contains(src))
                        {
                            //将路径添加到集合
                            pathlist.Add(dir);
                        }
                        getDirectory(dir, src);
                    }

                }
            }
            /// <summary>
            /// Starts from d1's children, so d1 itself is never tested against d2.
            /// </summary>
            public void threadMethod()
            {
                var theFolder = new DirectoryInfo(d1);
                string[] dirs = Directory.GetDirectories(d1);
                foreach (string dir in dirs)
                {
                    if ((new FileInfo(dir).Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && (new FileInfo(dir).Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        //线程运行方法
                        getDirectory(dir, d2);
                    }

                }
            }

        }

        /// <summary>
        /// 批量按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPLClicked(object sender, RoutedEventArgs e)
        {
            btn_pl.Visibility = Visibility.Hidden;
            btn_dg.Visibility = Visibility.Visible;
            btnPutId.Visibility = Visibility.Visible;
            makeDir = true;
            GridAll.Visibility = Visibility.Hidden;
            fileinfo_list.Visibility = Visibility.Visible;
            input_text_change(null,null);
            Util.SaveFolderPath(FolderName, "mode", "1");
        }
        /// <summary>
        /// 打开单个文件的按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDGClicked(object sender, RoutedEventArgs e)
        {
            btn_pl.Visibility = Visibility.Visible;
            btn_dg.Visibility = Visibility.Hidden;
            btnPutId.Visibility = Visibility.Hidden;
            makeDir = false;
            GridAll.Visibility = Visibility.Visible;
            fileinfo_list.Visibility = Visibility.Hidden;
            Util.SaveFolderPath(FolderName, "mode", "2");
        }

        //只允许输入数字和退格键
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Back || e.Key == Key.Left ||
                e.Key == Key.Right || e.Key == Key.Subtract)
            {
               
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None) //只允许输入数字 
                    {
                        e.Handled = true;
                    }
                
            }
            else
            {
                e.Handled = true;
            }
        }



        /// <summary>
        /// Both states reset the progress display, offsetCount and isError. true is the busy state:
        /// it hides the recommend button and disables start. false restores them and copies tjCount
        /// into the count box and its label.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar.Maximum = 100;
            progressBar.Value = 0;
            offsetCount = 0;
            LabelProgress.Content = "0%";
            isError = false;
            if (state)
            {
                BtnTuiJian.Visibility = Visibility.Hidden;
                LableBtn.Visibility = Visibility.Visible;
                btnFixOffset.Visibility = Visibility.Hidden;
                btn_command.IsEnabled = false;
                _isRun = true;
            }
            else
            {
                BtnTuiJian.Visibility = Visibility.Visible;
                LableBtn.Visibility = Visibility.Hidden;
                btnFixOffset.Visibility = Visibility.Visible;
                btn_command.IsEnabled = true;
                textbox_var.Text = tjCount.ToString();
                LableTuiJian.Content = "一张大图需要打包多少张碎图 推荐数量:"+ textbox_var.Text;
            }


        }
        /// <summary>
        /// Runs the recommendation on a fresh worker. It uses the current batch row's folder in
        /// batch mode and textBox1 otherwise, and reads the split and big options again first.
        /// SetProcedureState(true) clears isError before TjWork_Handler can set it.
        /// </summary>
        private void text_change(object sender, RoutedEventArgs e)
        {
            tjInPatn = textBox1.Text;
            if (makeDir)
            {
                tjInPatn = input_path;
            }
           
            if (!Directory.Exists(tjInPatn))
            {
                MessageBox.Show("导入目录不存在", "提示");
                return;
            }

            isCbUseSplite = false;
            isCheckedBig = cbMesBig.IsChecked == true;
            if (combobox.SelectedIndex == 0)
            {
                isCbUseSplite = cbUseSplite.IsChecked == true;
            }
            Util.BmpToPng(tjInPatn);
            SetProcedureState(true);
            tjWorker = new BackgroundWorker();
            tjWorker.WorkerReportsProgress = true;
            tjWorker.WorkerSupportsCancellation = true;
            tjWorker.DoWork += new DoWorkEventHandler(TjWork_Handler);
            tjWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunTjCompleted_Handler);

            if (!tjWorker.IsBusy)
            {
                tjWorker.RunWorkerAsync();
            }

            

        }

        /// <summary>
        /// Goes through the PNGs in order, summing width times height into bins against an area
        /// budget, which is larger when the big option is on. When adding an image reaches the
        /// budget, the finished bin's image count competes for the minimum and the image starts a
        /// new bin. The minimum, capped at 500, becomes tjCount. For example 1000x1000 images
        /// against 2.56e6 give bins of 2, so the result is 2. The last, unfilled bin is never
        /// compared.
        /// </summary>
        private void TjWork_Handler(object sender, DoWorkEventArgs args)
        {
            var slots = Directory.GetFiles(tjInPatn, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));

            //设定最大数
            double MaxNum = 2.56e6;
            if (isCheckedBig)
            {
                MaxNum = 9.765e6;
            }
           
             
            //计算current
            double currentNum = 0;
           
            int current = 0;
            int minCount = 500;
            foreach (string file in slots)
            {
                try
                {
                    
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile((@file)))
                    {
                        int ImgWidth = image.Width;
                        int ImgHeight = image.Height;

                        //过滤纹理超过2048的
                        if (ImgWidth > 2048 && ImgHeight > 2048)
                        {
                            continue;
                        }

                       
                        //切割透明修改中
                        if (isCbUseSplite)
                        {
                            //必须大于260;
                            if (ImgWidth > 260 || ImgHeight > 260)
                            {
                                title_packer tp = new title_packer();
                                int num = tp.GetSplitHeight(file);
                                ImgHeight = image.Height - num;

                            }

                        }
                        int currentValue = ImgWidth * ImgHeight;
                        currentNum += currentValue;
                        
                        if (currentNum >= MaxNum)
                        {
                            if (current < minCount)
                            {
                                minCount = current;
                            }
                            currentNum = currentValue;
                            current = 0;
                        }
                        current += 1;
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("资源错误!\r\n" + file, "错误");
                    isError = true;
                    return;
                }
               
            }

            tjCount = minCount > 500 ? 500 : minCount;
        }


        /// <summary>
        /// Single-mode Objects packs that would get 10 or fewer images per atlas tick the big
        /// option and run the same worker again with the larger budget. Batch mode goes straight on
        /// to pack the row. After an image error it returns before SetProcedureState, so the busy
        /// state stays.
        /// </summary>
        private void RunTjCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            if (isError)
            {
                //跳出
                return;
            }
           
            if (!makeDir)
            {
                if (combobox.SelectedIndex == 0 && !isCheckedBig && tjCount <= 10)
                {
                    cbMesBig.IsChecked = true;
                    isCheckedBig = true;
                    tjWorker.RunWorkerAsync();
                    return;
                }
            }
            
            SetProcedureState(false);
            if (makeDir) RunNext();
        }

        /// <summary>
        /// Any type change unticks the big option, and only Objects shows it. Indexes outside 0 to
        /// 2 keep the previous names.
        /// </summary>
        private void selecChange(object sender, SelectionChangedEventArgs e)
        {
            cbMesBig.IsChecked = false;
            cbMesBig.Visibility = Visibility.Hidden;
         
            if (combobox.SelectedIndex == 0)
            {
                select_Name = "Objects";
                pack_name = "obj";
                cbMesBig.Visibility = Visibility.Visible;
            }else if (combobox.SelectedIndex == 1)
            {
                select_Name = "Tiles";
                pack_name = "tiles";
            }
            else if (combobox.SelectedIndex == 2)
            {
                select_Name = "SmTiles";
                pack_name = "smtiles";
            }


        }

        /// <summary>
        /// Drives batch mode one row at a time. At the first row it marks each row with an id as
        /// pending. It then takes the row at runIndex and starts the recommendation, which leads to
        /// RunNext, and rows without an id are skipped by calling itself again. Past the last row
        /// it reports whether any row failed.
        /// </summary>
        private void RunTextChange()
        {
            errorIndex = 0;
            if (runIndex == 0)
            {
                ObservableCollection<FileListInfo> bookList = fileinfo_list.ItemsSource as ObservableCollection<FileListInfo>;
                foreach (FileListInfo f in bookList)
                {
                    if (!string.IsNullOrWhiteSpace(f.file_id))
                    {
                        f.file_state = "待执行";
                    }
                }
                fileinfo_list.ItemsSource = bookList;
            }

            input_path = string.Empty;
            if (fileinfo_list.Items.Count > runIndex)
            {
                FileListInfo file = fileinfo_list.Items.GetItemAt(runIndex) as FileListInfo;
                if (!string.IsNullOrWhiteSpace(file.file_id))
                {
                    input_path = file.fullPath;
                    offsetDir = Path.Combine(input_path, "Placements");
                    mapId = file.file_id;

                    // Sets input_path before text_change, which reads it in batch mode.
                    text_change(null, null);
                }
            } else
            {
                progressBar.Value = 0;
                if (fileinfo_list.Items.OfType<FileListInfo>().Any(f => f.file_state == "失败"))
                {
                    MessageBox.Show("有资源导出失败, 请单独打包失败资源!", "结果");
                    return;
                }
                MessageBox.Show("执行完成", "结果");
                return;
            }

            if (string.IsNullOrEmpty(input_path))
            {
                runIndex++;
                RunTextChange();
            }

        }

        /// <summary>
        /// Post-processes every plist under output_path, up to ten at a time. Each file is handled
        /// by PackAnim.DisposPng, then its source heights are read, then its offsets are rewritten.
        /// The height step must come first for ChangePlistOffset to find a height.
        /// </summary>
        private void SplitAllPng()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            var token = cts.Token;
             
            Parallel.ForEach(Directory.GetFiles(output_path, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".plist")),
            new ParallelOptions() { MaxDegreeOfParallelism = 10, CancellationToken = token },
            (@file, state) =>
            {                     
                PackAnim pa = new PackAnim();
                pa.DisposPng(@file);

                InitPlistSourceSize(@file);
                ChangePlistOffset(@file);
            }
            );
        }

        /// <summary>
        /// Renames every .bmp and .png under the folder, subfolders included, to a six-digit
        /// sequence in the folder's top level. For example the 13th file becomes 000012.png. A file
        /// that already has its target name is left alone. A failed move, such as onto an existing
        /// name, shows an error, and the sequence still advances.
        /// </summary>
        private void ResetPngName(string resetInPath)
        {
            if (!Directory.Exists(resetInPath))
            {
                return;
            }

            var slots = Directory.GetFiles(resetInPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".bmp") || s.ToLower().EndsWith(".png"));
            int currentId = 0;
            foreach (var slot in slots)
            {
                try
                {
                    FileInfo pngInfo = new FileInfo(slot);
                    string newName = string.Format("{0:D6}", currentId) + ".png";
                    string curFileName = Path.GetFileNameWithoutExtension(pngInfo.FullName);
                    if (newName == pngInfo.Name)
                    {
                        currentId++;
                        continue;
                    }
                    string newPath = Path.Combine(resetInPath, newName);
                    pngInfo.MoveTo(newPath);
                }
                catch (Exception)
                {
                    MessageBox.Show(this, "图片名重复", "错误");
                }
                currentId++;
            }
        }

        /// <summary>
        /// In batch mode only rows with an id are renumbered, each folder with its own sequence
        /// from 000000.
        /// </summary>
        private void ResetPngNameClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show(this, "导入目录为空", "提示");
                return;
            }
            if (makeDir)
            {
                List<string> dataPath = new List<string>();
               
                ObservableCollection<FileListInfo> bookList = fileinfo_list.ItemsSource as ObservableCollection<FileListInfo>;
                foreach (FileListInfo f in bookList)
                {
                    if (!string.IsNullOrWhiteSpace(f.file_id))
                    {
                        dataPath.Add(f.fullPath);
                    }
                }

                foreach (var path in dataPath)
                {
                    ResetPngName(path);
                }
            }else
            {
                string resetInPath = textBox1.Text;
                ResetPngName(resetInPath);
            }
            MessageBox.Show(this, "图片名已修改", "结果");
        }

        /// <summary>
        /// Opens the offset fix window without blocking, owned by this window so it stays in front
        /// of it.
        /// </summary>
        private void OpenFixOffsetClicked(object sender, RoutedEventArgs e)
        {
            FixDefObjOffset fix = new FixDefObjOffset();
            fix.Owner = this;
            fix.Show();
        }

        /// <summary>
        /// 上传ID
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EnterBtnPutId(object sender, RoutedEventArgs e)
        {
            // 正则获取 
            ObservableCollection<FileListInfo> bookList = fileinfo_list.ItemsSource as ObservableCollection<FileListInfo>;
            foreach (FileListInfo file in bookList)
            {
                Regex regex = new Regex(@"(\d+)", RegexOptions.IgnoreCase);
                Match matches = regex.Match(file.file_name);
                string outVal = matches.Groups[1].Value;
                int num;
                if (!string.IsNullOrEmpty(outVal) && int.TryParse(outVal, out num))
                {
                    file.file_id = num.ToString();
                }
            }
            fileinfo_list.ItemsSource = bookList;
        }


        /// <summary>
        /// Batch counterpart of the single-mode start. It takes the id from mapId and the count
        /// from textbox_var, which the recommendation or a retry just set. For example Objects with
        /// id 12 packs as "obj12_" into objects_12. A count of 0 or a setup exception marks the row
        /// failed and moves on.
        /// </summary>
        private void RunNext()
        {
            // 修改I文件名

            Util.SetDirNameBits(input_path);

            // 修改O的名字
            realPath = Path.Combine(textBox2.Text, select_Name.ToLower() + "_" + mapId);
            usePath = realPath;
            isChecked3 = cbMes3.IsChecked;
            // The split and big options are not read here. They keep the values text_change read
            // for this row.
            isChecked2 = cbMes2.IsChecked==true;
            
            try
            {
                isSucceed = true;
                errorStr = string.Empty;
                errorPngName = string.Empty;
                System.Windows.Forms.Application.DoEvents();
                btn_command_enable = true;// 可以继续点击按钮
                output_path = usePath;
                title_packer tp = new title_packer();
                name = pack_name + mapId + "_";
                string count = textbox_var.Text;
                
                if (count == "0")
                {
                    (fileinfo_list.Items.GetItemAt(runIndex) as FileListInfo).file_state = "失败";
                    runIndex++;
                    RunTextChange();
                    return;
                }
                else
                {
                    pngcount = 0;
                    bgWorker = new BackgroundWorker();
                    string result = tp.PackerTitle(input_path, output_path, name, count, out pngcount, isChecked2, isCbUseSplite);
                    Console.WriteLine("result ===== " + result);
                    btn_command.Visibility = Visibility.Hidden;
                    double pack_count = pngcount;
                    if (isChecked3 == true)
                    {
                        pack_count = pngcount * 3;
                    }

                    runProgress(pack_count);
                }
               

            }
            catch (Exception)
            {
                // A row whose packing setup throws is marked as failed, and the chain moves on.
                (fileinfo_list.Items.GetItemAt(runIndex) as FileListInfo).file_state = "失败";
                runIndex++;
                RunTextChange();
            }

        }

        /// <summary>
        /// Wraps a native window handle as a WinForms IWin32Window owner. Handle is implemented
        /// explicitly, so it is only reachable through the interface.
        /// </summary>
        public class OldWindow : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get
                {
                    return _handle;
                }
            }
        }

    }
}
