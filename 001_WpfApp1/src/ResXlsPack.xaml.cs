/*
 * Builds animation sprite sheets from numbered frame images. It reads a row-per-action spreadsheet
 * from the input folder. For each row it copies that action's frames into a temporary folder (one
 * per action, or one per direction for effects) and runs an external packer on it. It then deletes
 * the folder, rewrites offsets in the resulting plist and, for monsters, copies frame entries to
 * other direction indices. The work runs on a BackgroundWorker that reads inPath, outPath and
 * xlsPath, which are set before it starts, and passes progress text and the total step count to
 * the UI handler through the showLbStr and maximum fields. A final parallel pass hands every plist
 * under the output folder to PackAnim.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using NPOI.POIFS.FileSystem;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using static WpfApp1.ResXlsPack;
using Point = System.Windows.Point;

namespace WpfApp1
{
    public class CategoryInfo
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Carries the same settings as SplitActionInfo, but keeps the two flags as the typed NoActEnum
    /// and IgnoreOffsetEnum values instead of strings.
    /// </summary>
    public class ActionsInfo
    {
        /// <summary>
        /// 开始帧
        /// </summary>
        public string start { get; set; }

        public string frame { get; set; }

        /// <summary>
        /// 跳过数量
        /// </summary>
        public string skip { get; set; }

        public string dir { get; set; }

        /// <summary>
        /// 输出目录
        /// </summary>
        public string output { get; set; }

        public NoActEnum no_act_name { get; set; }

        public IgnoreOffsetEnum ignor_offset { get; set; }
    }

    /// <summary>no_act_name: 1 leaves the action name out of the frame file names.</summary>
    public enum NoActEnum
    {
        WithActName = 0,
        NoActName = 1
    }

    /// <summary>ignore_offset: 1 drops the frames' offsets.</summary>
    public enum IgnoreOffsetEnum
    {
        KeepOffset = 0,
        IgnoreOffset = 1
    }

    /// <summary>
    /// Bindable row holding an action's name and id; each setter raises PropertyChanged on every
    /// assignment, even when the value is unchanged, so a bound list refreshes.
    /// </summary>
    internal class ActionListInfo : INotifyPropertyChanged
    {
        private string _id;
        private string _name;

        public ActionListInfo(string name, string id)
        {
            _name = name;
            _id = id;
        }

        public string action_name
        {
            get => _name;
            set
            {
                _name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(action_name)));
            }
        }

        public string action_id
        {
            get => _id;
            set
            {
                _id = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(action_id)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Bindable row for a file name and id, built the same way as ActionListInfo: every assignment
    /// raises PropertyChanged.
    /// </summary>
    internal class FileListInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// 文件编号
        /// </summary>
        private string _id;

        /// <summary>
        /// 文件名
        /// </summary>
        private string _name;

        public FileListInfo(string name, string id)
        {
            _name = name;
            _id = id;
        }

        public string file_name
        {
            get => _name;
            set
            {
                _name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(file_name)));
            }
        }

        public string file_id
        {
            get => _id;
            set
            {
                _id = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(file_id)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Bindable, string-typed copy of the ActionsInfo settings; values stay as entered text and are
    /// not parsed here.
    /// </summary>
    internal class SplitActionInfo : INotifyPropertyChanged
    {
        private string _dir;
        private string _frame;
        private string _ignorOffset;
        private string _no_act_name;
        private string _output;
        private string _skip;
        private string _start;

        public SplitActionInfo(string start, string frame, string skip, string output, string dir, string noActName,
            string ignorOffset)
        {
            _start = start;
            _frame = frame;
            _skip = skip;
            _output = output;
            _dir = dir;
            _no_act_name = noActName;
            _ignorOffset = ignorOffset;
        }

        public string start
        {
            get => _start;
            set
            {
                _start = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(start)));
            }
        }

        public string frame
        {
            get => _frame;
            set
            {
                _frame = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(frame)));
            }
        }

        public string skip
        {
            get => _skip;
            set
            {
                _skip = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(skip)));
            }
        }

        public string output
        {
            get => _output;
            set
            {
                _output = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(output)));
            }
        }

        public string dir
        {
            get => _dir;
            set
            {
                _dir = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(dir)));
            }
        }

        public string no_act_name
        {
            get => _no_act_name;
            set
            {
                _no_act_name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(no_act_name)));
            }
        }

        public string ignor_offset
        {
            get => _ignorOffset;
            set
            {
                _ignorOffset = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ignor_offset)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public partial class ResXlsPack : Window
    {
        /// <summary>
        /// Key passed to Util.GetFolderPath and Util.SaveFolderPath so this window's remembered
        /// input and output folders are stored under their own name.
        /// </summary>
        private const string FolderName = "ResXlsPack";
        /// <summary>
        /// Copied from the text boxes before the worker starts, because the worker thread must not
        /// read WPF controls directly.
        /// </summary>
        private string inPath;
        private string outPath;
        private string xlsPath;

        /// <summary>
        /// Maps the numeric type code in spreadsheet column 1 to the name used in output file
        /// names; a code not listed here passes through unchanged, and only code 4 ("sfx") selects
        /// the per-direction effect branch.
        /// </summary>
        private Dictionary<string, string> typeDirectory;

        /// <summary>
        /// One entry per valid spreadsheet row, rebuilt at the start of every DoWork run.
        /// </summary>
        private List<PackMes> allInfoList;

        /// <summary>
        /// Status text written by the worker and shown by ProgressChanged_Handler on the next
        /// progress report.
        /// </summary>
        private string showLbStr;

        /// <summary>
        /// Total number of progress steps: a placeholder of 100 from SetProcedureState, then
        /// recomputed from the spreadsheet in DoWork_Handler before the first report.
        /// </summary>
        private double maximum;

        public ResXlsPack()
        {
            InitializeComponent();
            // Restores the folders last saved by SaveVersions, so the window reopens with the
            // previous paths.
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // Filled on Loaded rather than in the constructor; DoWork_Handler depends on it, and
            // packing can only start after the window has loaded.
            typeDirectory = new Dictionary<string, string>
            {
                { "1", "player" },
                { "2", "monster" },
                { "3", "npc" },
                { "4", "sfx" },
                { "6", "weapon" },
                { "7", "shield" },
                { "8", "wings" },
                { "9", "hair" },
                { "14", "custom1" },
                { "15", "custom2" },
                { "16", "custom3" },
                { "17", "custom4" },
                { "18", "custom5" }
            };
        }

        /// <summary>
        /// Persists both folder paths; it is called before each pack so that a failed run still
        /// remembers them.
        /// </summary>
        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                textBox1.Text = dialog.SelectedPath;
        }

        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                textBox2.Text = dialog.SelectedPath;
        }

        /// <summary>
        /// On close, shows the main window again if one was recorded in Util.mainScene.
        /// </summary>
        private void Windows_close(object sender, CancelEventArgs e)
        {
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        /// <summary>
        /// 进度设置
        /// </summary>
        public void SetProcedureState(bool state)
        {
            // Every control update goes through Dispatcher.Invoke, so this can be called from the
            // UI thread or from the worker.
            progressBar1.Dispatcher.Invoke(() => { progressBar1.Value = 0; });
            LabelProgress.Dispatcher.Invoke(() => { LabelProgress.Content = "0%"; });
            maximum = 100;
            showLbStr = "正在打包请等待......";
            lbShow.Dispatcher.Invoke(() => { lbShow.Content = showLbStr; });
            // While packing, the pack button is hidden so a second run cannot start over the same
            // fields; false restores the idle layout.
            if (state)
            {
                lbShow.Dispatcher.Invoke(() => { lbShow.Visibility = Visibility.Visible; });
                btnPack.Dispatcher.Invoke(() => { btnPack.Visibility = Visibility.Hidden; });
                progressBar1.Dispatcher.Invoke(() => { progressBar1.Visibility = Visibility.Visible; });
                LabelProgress.Dispatcher.Invoke(() => { LabelProgress.Visibility = Visibility.Visible; });
            }
            else
            {
                lbShow.Dispatcher.Invoke(() => { lbShow.Visibility = Visibility.Hidden; });
                btnPack.Dispatcher.Invoke(() => { btnPack.Visibility = Visibility.Visible; });
                progressBar1.Dispatcher.Invoke(() => { progressBar1.Visibility = Visibility.Hidden; });
                LabelProgress.Dispatcher.Invoke(() => { LabelProgress.Visibility = Visibility.Hidden; });
            }
        }

        private void ClearResClicked(object sender, RoutedEventArgs e)
        {
            // Validation happens on the UI thread before anything is saved or started; a missing
            // input folder aborts with a message.
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录不存在!", "提示");
                return;
            }

            Util.CheckDir(textBox2.Text);
            SaveVersions();

            // The configuration workbook must sit in the input folder under this fixed name;
            // CreateXlsClicked copies one there.
            xlsPath = Path.Combine(textBox1.Text, "资源打包配置.xls");
            if (!File.Exists(xlsPath))
            {
                MessageBox.Show($"{xlsPath}不存在!\r\n请点击添加配置", "提示");
                return;
            }
            SetProcedureState(true);
            // Snapshot the paths now; later edits to the text boxes do not affect a running pack.
            inPath = textBox1.Text;
            outPath = textBox2.Text;

            //新线程去执行打包
            var backgroundWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the thread that
            // started it, here the UI thread, while DoWork runs on a pool thread.
            backgroundWorker.DoWork += DoWork_Handler;
            backgroundWorker.ProgressChanged += ProgressChanged_Handler;
            backgroundWorker.RunWorkerCompleted += RunWorkerCompleted_Handler;
            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// 进度条修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            // The maximum is reapplied on every report because DoWork changes it after the bar was
            // reset to 100.
            progressBar1.Dispatcher.Invoke(() => { progressBar1.Maximum = maximum; });
            lbShow.Dispatcher.Invoke(() => { lbShow.Content = showLbStr; });
            progressBar1.Dispatcher.Invoke(() => { progressBar1.Value = args.ProgressPercentage; });
            // Converts the step index to a percentage of maximum; for example, step 250 of 500
            // shows 50%.
            var rv = args.ProgressPercentage * 100 / progressBar1.Maximum;
            rv = Math.Round(rv, 2);
            // Capped just below 100 so the label never reads complete before the completed handler
            // runs.
            rv = rv > 99.8 ? 99.8 : rv;
            LabelProgress.Dispatcher.Invoke(() => { LabelProgress.Content = rv + "%"; });
        }


        /// <summary>
        /// 生成python参数
        /// </summary>
        /// <param name="cName"></param>
        /// <param name="packPath"></param>
        /// <param name="outStr"></param>
        /// <returns></returns>
        private string GetPythonArgs(string cName, string packPath, string outStr)
        {
            Util.setBlank(ref packPath);
            Util.setBlank(ref outStr);
            var fName = "Packer";
            // Fields are joined with "&&"; for example, cName "player_0001_m_run" produces
            // "function&&Packer&&player_0001_m_run&&" followed by the two paths and the fixed
            // trailing field.
            var str = "function&&" + fName + "&&" + cName + "&&" + packPath + "&&" + outStr + "&&10#0#1#1#1";
            return str;
        }

        /// <summary>
        /// 执行打包动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            // Runs CallPython.exe on one staging folder, using the folder's name as the sheet name
            // and outPath as the destination, and blocks until the process exits.
            void CreatePack(string dirPath)
            {
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = Path.Combine(Environment.CurrentDirectory, "tools", "CallPython.exe"),
                        Arguments = GetPythonArgs(Path.GetFileName(dirPath), dirPath, outPath),
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };
                process.Start();
                // Closing stdin right away means the child gets end-of-input if it tries to read
                // from it.
                process.StandardInput.Close();
                // Stderr is drained asynchronously while stdout is read to the end, so a full
                // stderr pipe cannot block the child while this thread waits on stdout.
                var errorTask = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Console.WriteLine("strOuput:" + output);
                process.WaitForExit();
                Console.WriteLine("strError:" + errorTask.Result);
                process.Close();
            }

            var backgroundWorker = sender as BackgroundWorker;
            var index = 0;
            // Step count starts at zero and is summed per row so it matches the number of
            // ReportProgress calls made below.
            maximum = 0;
            allInfoList = new List<PackMes>();
            var xls = new tools.NPOIHelper(xlsPath);
            try
            {
                var excel = xls.ReadOnlydXml(false);
                for (var i = 0; i <= excel.LastRowNum; i++)
                {
                    var row = excel.GetRow(i);
                    // Rows with no first cell are skipped, as are rows whose first cell contains
                    // ";;" or "//", which makes those rows comments.
                    if (row == null || row.GetCell(0) == null) continue;
                    var cell_1 = row.GetCell(0).ToString();
                    if (cell_1.Contains(";;")) continue;
                    if (cell_1.Contains("//")) continue;

                    var info = new PackMes();
                    // Columns 1 to 7 are required and columns 8 and 9 are optional; a row missing
                    // any required cell is ignored. Each TryParse that fails leaves that field at
                    // 0.
                    if (row.GetCell(1) != null && row.GetCell(2) != null && row.GetCell(3) != null &&
                        row.GetCell(4) != null && row.GetCell(5) != null && row.GetCell(6) != null &&
                        row.GetCell(7) != null)
                    {
                        int.TryParse(cell_1, out info.id);
                        var typeStr = row.GetCell(1).ToString();
                        if (typeDirectory.TryGetValue(typeStr, out var type))
                            info.type = type;
                        else
                            info.type = typeStr;
                        info.sex = row.GetCell(2).ToString();
                        info.act = row.GetCell(3).ToString();
                        int.TryParse(row.GetCell(4).ToString(), out info.start);
                        int.TryParse(row.GetCell(5).ToString(), out info.count);
                        int.TryParse(row.GetCell(6).ToString(), out info.skip);
                        int.TryParse(row.GetCell(7).ToString(), out info.dir);
                        if (row.GetCell(8) != null)
                            int.TryParse(row.GetCell(8).ToString(), out info.black);
                        if (row.GetCell(9) != null)
                            int.TryParse(row.GetCell(9).ToString(), out info.oneDir);
                        allInfoList.Add(info);
                        // One step per copied frame, plus one packer step per action, or one per
                        // direction for type "4". For example, count 8 and dir 5 give 41 steps for
                        // a player and 45 for an effect.
                        maximum += info.count * info.dir;
                        if (typeStr == "4")
                            maximum += info.dir;
                        else
                            maximum++;
                    }
                }
            }
            catch (Exception)
            {
            }

            Util.SetDirNameBits(inPath);
            foreach (var info in allInfoList)
            {
                // Frames for each direction occupy count+skip consecutive numbers in the input
                // folder, so skip is the gap between one direction's block and the next.
                var frameNum = info.count + info.skip;
                if (info.type != "sfx")
                {
                    // Non-effect actions pack all directions into a single sheet named
                    // type_id_sex_act, with the id padded to four digits.
                    var outName = $"{info.type}_{info.id:D4}_{info.sex}_{info.act}";
                    var outIdPath = Path.Combine(outPath, outName);

                    Util.CreateDir(outIdPath);
                    var pListOffsetDic = new Dictionary<string, Point>();
                    for (var d = 0; d < info.dir; d++)
                    {
                        var dirId = 0;
                        for (var f = info.start; f < info.start + info.count; f++)
                        {
                            //拷贝文件动作就这么算从 xls文件第几个开始+总帧数*方向
                            var id = f + d * frameNum;
                            var pngName = string.Format("{0:D6}.png", id);
                            var pngPath = Path.Combine(inPath, pngName);

                            // dirId advances only when a copy succeeds, so missing source frames
                            // leave no gaps in the numbering within a direction.
                            var newName = $"{info.type}_{info.id:D4}_{info.sex}_{info.act}_{d}_{dirId:D4}.png";
                            var pngNewPath = Path.Combine(outIdPath, newName);
                            if (CopyFile(pngPath, pngNewPath, info.black)) //png
                            {
                                // The offset is read from the original source path, not the copy,
                                // and is keyed by the new frame name that the packer will write
                                // into the plist.
                                pListOffsetDic[newName] = Util.GetOffsetTxtPoint(pngPath); //获取文件后缀偏移量数据,存到数组

                                showLbStr = "拷贝资源:" + pngName;
                                backgroundWorker.ReportProgress(index);
                                index++;
                                dirId++;
                            }
                        }
                    }

                    // The packer step is reported before the packer runs, so the label names the
                    // sheet currently being built.
                    showLbStr = $"打包{outName}.plist";
                    backgroundWorker.ReportProgress(index);
                    index++;
                    CreatePack(outIdPath);
                    // The staging folder is deleted once the packer returns; the plist is expected
                    // beside it as folder path + ".plist".
                    Directory.Delete(outIdPath, true); //删除中间文件

                    var plistPath = outIdPath + ".plist"; //plist路径
                    ChangePlistFile(plistPath, pListOffsetDic); //改动plist 写入位置偏移量
                    // ChangeMonsterPlist also checks the file name itself and does nothing unless
                    // it contains "monster".
                    if (info.oneDir == 1) ChangeMonsterPlist(plistPath);
                }
                else
                {
                    // Effects get a separate sheet per direction, named sfx_id_direction, with the
                    // same count+skip frame layout.
                    for (var f = 0; f < info.dir; f++)
                    {
                        var outFilePath = string.Format("sfx_{0:D4}_{1}", info.id, f); //特效专用

                        var outIdPath = Path.Combine(outPath, outFilePath);
                        Util.CreateDir(outIdPath);
                        var dirId = 0;
                        var pListOffsetDic = new Dictionary<string, Point>();
                        for (var j = info.start; j < info.start + info.count; j++)
                        {
                            var pngId = j + f * frameNum;
                            var pngName = string.Format("{0:D6}.png", pngId);
                            var pngPath = Path.Combine(inPath, pngName);
                            // Effect frame names leave out sex and act, unlike other types.
                            var newName = $"{info.type}_{info.id:D4}_{f}_{dirId:D4}.png"; //特效专用
                            var pngNewPath = Path.Combine(outIdPath, newName);
                            if (CopyFile(pngPath, pngNewPath, info.black)) //png
                            {
                                pListOffsetDic[newName] = Util.GetOffsetTxtPoint(pngPath); //获取文件后缀偏移量数据,存到数组
                                showLbStr = "拷贝资源:" + pngName;
                                backgroundWorker.ReportProgress(index);
                                index++;
                                dirId++;
                            }
                        }

                        showLbStr = $"打包{outFilePath}.plist";
                        backgroundWorker.ReportProgress(index);
                        index++;
                        CreatePack(outIdPath);
                        Directory.Delete(outIdPath, true); //删除中间文件

                        var plistPath = outIdPath + ".plist"; //plist路径
                        ChangePlistFile(plistPath, pListOffsetDic); //改动plist 写入位置偏移量
                        if (info.oneDir == 1) ChangeMonsterPlist(plistPath);
                    }
                }
            }

            // Runs after every row is packed and walks the whole output folder, so plists left
            // there by earlier runs are processed too.
            SplitAllPlist(outPath);
        }

        /// <summary>
        /// Returns false when neither name.png nor name.bmp exists, so the caller neither counts
        /// the frame nor records an offset for it.
        /// </summary>
        private bool CopyFile(string path, string outPngPath, int black)
        {
            var des = "png";
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(path) + ".bmp");
                des = "bmp";
            }

            if (!File.Exists(path)) return false;
            // With black set to 1 the image goes through ImageLibraries.WipeBlackImage2 whatever
            // its format; otherwise a bmp is re-encoded as png and a png is copied over any
            // existing file.
            if (black == 1) //全是黑色的改成白色
                ImageLibraries.WipeBlackImage2(path, outPngPath, 0);
            else if (des == "bmp")
                using (var mp = new Bitmap(path, false))
                {
                    mp.Save(outPngPath, System.Drawing.Imaging.ImageFormat.Png);
                }
            else
                File.Copy(path, outPngPath, true);
            return true;
        }

        private void SplitAllPlist(string cPath)
        {
            if (!Directory.Exists(cPath)) return;
            var token = new CancellationTokenSource();
            var cToken = token.Token;
            // The ".plist" match ignores case; at most ten files are handed to PackAnim at once,
            // each with its own instance.
            Parallel.ForEach(Directory.GetFiles(cPath, "*.*", SearchOption.AllDirectories).Where(
                    s => s.ToLower().EndsWith(".plist")),
                new ParallelOptions { MaxDegreeOfParallelism = 10, CancellationToken = cToken }, (file, state) =>
                {
                    var oPlist = new PackAnim();
                    oPlist.DisposPng(file);
                });
        }

        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            // An exception thrown inside DoWork_Handler, including from ChangeMonsterPlist,
            // arrives here as args.Error, and the button is restored before the message is shown.
            if (args.Error != null)
            {
                MessageBox.Show("打包失败：" + args.Error.Message, "错误");
                return;
            }
            MessageBox.Show("打包完成", "成功");
        }

        /// <summary>
        /// 修改plist 转换位置
        /// </summary>
        /// <example>
        /// {0,0},{{82,56},{70,76}}  ->   {{0,0},{{-12,16},{44,44}}}
        /// <string>{41,55}</string>  ->   {9.0, -19.0}
        /// </example>
        private void ChangePlistFile(string plistPath, Dictionary<string, Point> offsetDic)
        {
            // Expects a plist whose root dict holds a nested dict of alternating frame-name keys
            // and per-frame dicts, which is why the loop below pairs even and odd children.
            if (!File.Exists(plistPath)) return;
            try
            {
                var xElement = XDocument.Load(plistPath).Root;
                var element = xElement.Element("dict");
                var element2 = element.Element("key");
                var xes = element.Element("dict").Elements();
                int i = 0;
                string name = string.Empty;;
                foreach (var element3 in xes)
                {
                    // Even children are frame-name keys; odd children are that frame's property
                    // dict, so name always holds the key just before the dict being edited.
                    if (i % 2 == 0)
                    {
                        name = element3.Value;
                    }
                    else
                    {
                        string value = string.Empty;
                        string fY = string.Empty;
                        int x = 0, y = 0;
                        //校准 sourceColorRect
                        foreach (var element11 in element3.Elements())
                        {
                            // Inside a frame dict, keys and values also alternate, so value holds
                            // the previous sibling's text and a match marks the current element as
                            // the value for that key.
                            if (value == "sourceColorRect")
                            {
                                // Stripping every brace turns "{{82,56},{70,76}}" into
                                // 82,56,70,76; x and y keep 82 and 56, and the rect becomes
                                // {{0,0},{70,76}}.
                                var arr = element11.Value.Replace("{", "").Replace("}", "").Split(',');
                                int.TryParse(arr[0], out x);
                                int.TryParse(arr[1], out y);
                                element11.Value = "{{0,0},{" + $"{arr[2]:G},{arr[3]:G}" + "}}"; //X Y
                            }

                            value = element11.Value;
                        }

                        // A second pass is needed because the offset is rebuilt from x and y,
                        // which are only known after sourceColorRect has been read, whichever key
                        // comes first.
                        foreach (var element10 in element3.Elements())
                        {
                            if (value == "offset")
                            {
                                //校准偏移量
                                if (offsetDic.TryGetValue(name, out var point))
                                    element10.Value = "{" + $"{x + point.X:G},{(-y - point.Y) + "}"}"; //反转
                            }

                            // Keeps the width and height from the frame rect so that sourceSize,
                            // when it follows, can be set equal to them.
                            if (value == "frame")
                            {
                                //记录下动作宽高
                                var arr = element10.Value.Replace("{", "").Replace("}", "").Split(',');
                                var allX = arr[2];
                                var allY = arr[3];
                                fY = "{" + $"{allX:G},{allY:G}" + "}"; //X Y
                            }

                            if (value == "sourceSize")
                            {
                                //素材大小和动作大小一样
                                element10.Value = fY;
                            }

                            value = element10.Value;
                        }
                    }

                    i++;
                }

                // The file is saved only if every frame was handled; on an exception it stays as
                // the packer wrote it, and the error is shown in a message box.
                xElement.Save(plistPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("check_plist_offset_err：" + ex.Message);
            }
        }

        private void ChangeMonsterPlist(string plistPath)
        {
            if (!Path.GetFileName(plistPath).Contains("monster")) return;
            var xElement = XDocument.Load(plistPath).Root;
            var element = xElement.Element("dict");
            var element2 = element.Element("dict");
            var xes = element2.Elements();
            var list = new List<XElement>();
            // 首先收集现有的所有元素
            foreach (var element3 in xes) list.Add(element3);

            // 然后遍历列表进行修改
            foreach (var element3 in list)
                if (element3.Value.Contains(".png"))
                {
                    // The index test below assumes names shaped like
                    // monster_0012_m_run_0_0003.png, where part 4 is the direction; underscores
                    // inside sex or act would shift it.
                    var names = element3.Value.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    // Each frame key gets copies for direction indices 1 to 7; for example,
                    // monster_0012_m_run_0_0003.png gains monster_0012_m_run_3_0003.png when i is
                    // 3.
                    for (var i = 1; i <= 7; i++)
                    {
                        var description = new XElement(element3.Name, element3.Value);
                        var frameName = string.Empty;
                        for (var j = 0; j < names.Length; j++)
                            if (j == 4) //修改方向
                                frameName += i + "_";
                            else if (names[j].Contains(".png")) //名字带.png不加下划线
                                frameName += names[j];
                            else
                                frameName += names[j] + "_";
                        description.Value = frameName;
                        element2.Add(description);
                        // The key's following sibling is its property dict; because that node
                        // already has a parent, Add places a copy of it after the new key instead
                        // of moving it.
                        element2.Add(element3.NextNode);
                    }
                }

            xElement.Save(plistPath);
        }

        private void TbChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// 创建配置文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateXlsClicked(object sender, RoutedEventArgs e)
        {
            // Overwrites the workbook that the pack step reads from the input folder with the file
            // the user picks.
            var path = System.IO.Path.Combine(textBox1.Text, "资源打包配置.xls");
            var file = new System.Windows.Forms.OpenFileDialog();
            file.InitialDirectory = "";
            file.Title = "选择文件";
            file.Filter = "表格|*.xls";
            file.FileName = "";
            file.FilterIndex = 1;
            file.Multiselect = false;
            file.RestoreDirectory = true;
            file.DefaultExt = "xls";
            if (file.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            var str = file.FileName;
            if (System.IO.File.Exists(str))
            {
                try
                {
                    System.IO.File.Copy(str, path, true);
                    MessageBox.Show("添加成功", "提示");
                }
                catch (Exception ex)
                {
                    // Any copy failure is reported as the target workbook being open in another
                    // program.
                    MessageBox.Show("请先关闭" + path, "提示");
                }
            }
        }
        /// <summary>
        /// 打开表格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenXlsClicked(object sender, RoutedEventArgs e)
        {
            var path = System.IO.Path.Combine(textBox1.Text, "资源打包配置.xls");
            if (System.IO.File.Exists(path))
            {
                // Opens the existing workbook from the input folder; when it is missing, the user
                // is asked to add one first.
                System.Diagnostics.Process.Start(path);
            }
            else
            {
                MessageBox.Show("请先添加配置", "提示");
            }
        
        }
    }

    /// <summary>
    /// One spreadsheet row: the id, the type name after mapping, sex and act from columns 2 and 3,
    /// then start frame, frames per direction (count), gap between directions (skip) and direction
    /// count, with the black and oneDir flags where 1 turns the option on.
    /// </summary>
    public class PackMes
    {
        public int id;
        public string type;
        public string sex;
        public string act;
        public int start;
        public int count;
        public int skip;
        public int dir;
        public int black;
        public int oneDir;
    }
}
