/*
 * Batch-processes a folder of game image assets in three modes, each run on a BackgroundWorker
 * that drives the shared progress bar through ProgressChanged_Handler. Mode one converts PNGs
 * (from anim and scene if present, otherwise the whole input) into ETC textures with an external
 * tool. It gzips them into the output tree and then copies every other file across. Mode two
 * re-encodes PNGs with another external tool, and mode three only encrypts. Modes one and two can
 * finish with an encryption pass over the output using the key loaded by UpdateNewKey. Per-file
 * work runs four at a time through Parallel.ForEach, and the current file name travels through
 * comStr, which a UI timer copies to a label.
 */
using ICSharpCode.SharpZipLib.Zip;
using Ionic.Zlib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Label = System.Windows.Controls.Label;
using Timer = System.Windows.Forms.Timer;

namespace WpfApp1
{
    /// <summary>
    /// Interaction logic for NewPngToEtc.xaml
    /// </summary>
    public partial class NewPngToEtc : Window
    {
        /// <summary>
        /// Section name under which Util saves and restores this window's input and output folder
        /// choices.
        /// </summary>
        private const string FolderName = "NewPngToEtc";
        /// <summary>
        /// Replaced by a fresh worker on each mode-one or mode-two start, so handlers from an
        /// earlier run are not attached twice; the closing handler cancels whichever instance is
        /// current.
        /// </summary>
        private BackgroundWorker bgWorker = new BackgroundWorker();
        /// <summary>
        /// Static, so every window shares this source; its token goes to every Parallel.ForEach
        /// below. Per-file stopping inside the loops comes from the worker's CancellationPending
        /// instead.
        /// </summary>
        private static readonly CancellationTokenSource cts = new CancellationTokenSource();

        private string inPath;
        /// <summary>
        /// Root expected to hold scripts/game_config/cfg_model_info.lua; copied from textBox3 on
        /// the UI thread and read by InitModelInfoXls on the worker thread.
        /// </summary>
        private string mirPath;
        private string outName;
        /// <summary>
        /// Output root: the chosen output folder plus the input folder's name, so input D:\dev with
        /// output E:\out gives E:\out\dev. Input paths are mapped into it with string Replace of
        /// inPath.
        /// </summary>
        private string outPath;
        /// <summary>
        /// Snapshot of the encrypt checkbox, taken before the worker starts because the worker
        /// reads it later.
        /// </summary>
        private bool isCbJm = false;
        /// <summary>
        /// Scratch folder outCaChe under the working directory, holding intermediate ETC files;
        /// mode one's completion handler deletes it when the run ended without an error.
        /// </summary>
        private string outPath2;
        public string ReceiveMes;
        /// <summary>
        /// Cleared when mode two starts; mode three's completion handler shows a non-empty value as
        /// an error instead of finishing.
        /// </summary>
        private string errorStr = "";
        /// <summary>
        /// Numeric model type from the config file mapped to the file-name prefix used by
        /// ChangeBendPng, filled by InitModeTypeDic.
        /// </summary>
        private Dictionary<int, string> modelTypeDic;
        /// <summary>
        /// Keys such as monster_12 for models whose blendmode is 1 or 2; rebuilt at the start of
        /// each mode-one run and looked up by ChangeBendPng.
        /// </summary>
        private Dictionary<string, bool> modelDic = new Dictionary<string, bool>();
        /// <summary>
        /// Total for the current pass; each progress report copies it into the progress bar
        /// maximum, and an encryption pass replaces it with its own file count.
        /// </summary>
        private double proMaxNum = 100;
        private IEnumerable<string> pngList = new List<string>();
        /// <summary>
        /// Anim or scene PNGs that were not ETC when the encryption pass reached them; parallel
        /// writers lock on the list, and the completion handler writes it to a report.
        /// </summary>
        private List<string> errorFileList = new List<string>();
        /// <summary>
        /// Current file name prefixed with an underscore, written by worker threads and shown by
        /// the 100 ms timer, so no worker touches the label directly.
        /// </summary>
        private string comStr = "";
        /// <summary>
        /// Encryption key loaded from Util settings and passed as the third argument to the
        /// encryption tool; an empty value makes the label show the default-password text.
        /// </summary>
        private string useKey;
        /// <summary>
        /// Working directory captured in the constructor; the tools folder and the cache folder are
        /// resolved against it.
        /// </summary>
        private string root_path;

        BackgroundWorker newKeyWorker;
        Window setPath;
        /// <summary>
        /// Wraps UpdateNewKey and is handed to each SetPath window opened from the key link.
        /// </summary>
        public CloseSetDel closeSetFunc;
        /// <summary>
        /// Windows Forms timer that publishes comStr to lbShowTips; it ticks on the UI thread's
        /// message loop.
        /// </summary>
        private Timer timerGetTime;

        public NewPngToEtc()
        {
            InitializeComponent();
            root_path = Environment.CurrentDirectory;
            closeSetFunc = new CloseSetDel(UpdateNewKey);
        }

        /// <summary>
        /// Restores the saved input and output folders into the text boxes, then builds the key
        /// label, the model-type table and the tip timer. InitModeTypeDic has to run before any
        /// mode-one run, because InitModelInfoXls looks types up in modelTypeDic.
        /// </summary>
        private void UiLoaded(object sender, RoutedEventArgs e)
        {
            AddToolTip();
            Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev", "\\anim");
            textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalOut", "");
            UpdateNewKey();
            InitModeTypeDic();
            InitShowTips();
        }
        private void Helpclick(object sender, System.EventArgs e)
        {
            Process.Start("http://video-help.example:9999/shipin/ysjmgj.mp4");
        }
        private void AddToolTip() {
            btnStart.ToolTip = "anim与scene打包的图集使用此压缩\n减少闪退资源不加载问题, 不兼容普通压缩";
            btnStart2.ToolTip = "res资源使用, 也可使用第三方工具";
            btnStart3.ToolTip = "可加密所有资源(注意:客户端TXT加密后乱码)";
            cbJm.ToolTip = "勾选加密 执行地图特效压缩或普通压缩会同时进行加密";
            textBox3.ToolTip = "读取路径下/scripts/game_config/cfg_model_info.lua\n用以解决素材压缩后出现模糊的情况!";
            lbDev.ToolTip = "读取路径下/scripts/game_config/cfg_model_info.lua\n用以解决素材压缩后出现模糊的情况!";
            lbShowText1.ToolTip = "选择dev会压缩dev/scene和dev/anim文件夹的资源";
        }
        /// <summary>
        /// Folder picker for the input box; cancelling the dialog leaves the box unchanged, and the
        /// same holds for the two pickers below.
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true,
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dialog.SelectedPath;
            }
        }
        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true,
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = dialog.SelectedPath;
            }
        }
        private void BtnOpenFileClicked3(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true,
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox3.Text = dialog.SelectedPath;
            }
        }
        /// <summary>
        /// Saves the input folder, then looks for scripts/game_config/cfg_model_info.lua under the
        /// folder, its parent and its grandparent, and puts the first match into textBox3. For
        /// input D:\proj\dev\anim with the config under D:\proj\dev, the second check hits and
        /// textBox3 becomes D:\proj\dev. If nothing matches, textBox3 keeps its earlier value.
        /// </summary>
        private void TextChanged1(object sender, TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            if (Directory.Exists(textBox1.Text))
            {
                string mrPath1 = Path.Combine(textBox1.Text, "scripts/game_config");
                if (Directory.Exists(mrPath1) && File.Exists(Path.Combine(mrPath1, "cfg_model_info.lua")))
                {
                    textBox3.Text = textBox1.Text;
                    return;
                }
                string parentPath = Path.GetDirectoryName(textBox1.Text);
                // GetDirectoryName returns null at a drive root, which ends the upward walk.
                if (parentPath == null)
                    return;
                string mrPath2 = Path.Combine(parentPath, "scripts/game_config");
                if (Directory.Exists(mrPath2) && File.Exists(Path.Combine(mrPath2, "cfg_model_info.lua")))
                {
                    textBox3.Text = parentPath;
                    return;
                }
                string parentPath2 = Path.GetDirectoryName(parentPath);
                if (parentPath2 == null)
                    return;
                string mrPath3 = Path.Combine(parentPath2, "scripts/game_config");
                if (Directory.Exists(mrPath3) && File.Exists(Path.Combine(mrPath3, "cfg_model_info.lua")))
                {
                    textBox3.Text = parentPath2;
                    return;
                }
            }
        }
        private void TextChanged2(object sender, TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }
        private void TextChanged3(object sender, TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Resets the bar, the percentage label and comStr at both the start and the end of a run.
        /// Hiding all three start buttons while busy keeps a second run from starting over the
        /// shared fields.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar1.Value = 0;
            progressBar1.Maximum = 100;
            LabelProgress.Content = "0%";
            comStr = "";
            if (state)
            {
                btnStart.Visibility = Visibility.Hidden;
                btnStart2.Visibility = Visibility.Hidden;
                btnStart3.Visibility = Visibility.Hidden;
            }
            else
            {
                btnStart.Visibility = Visibility.Visible;
                btnStart2.Visibility = Visibility.Visible;
                btnStart3.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Polls comStr every 100 ms instead of having workers marshal each file name to the UI
        /// thread.
        /// </summary>
        void InitShowTips()
        {
            timerGetTime = new System.Windows.Forms.Timer();
            timerGetTime.Tick += new EventHandler(HandleTime);
            timerGetTime.Interval = 100;
            timerGetTime.Enabled = true;
            timerGetTime.Start();
        }
        public void HandleTime(Object myObject, EventArgs myEventArgs)
        {
            lbShowTips.Content = comStr;
        }
        /// <summary>
        /// Asks any running worker to stop; the loops notice this through CancellationPending on
        /// their next file, so a file already being processed still finishes. The main window is
        /// then shown again.
        /// </summary>
        private void Windows_close(object sender, CancelEventArgs e)
        {
            if (bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }
            if (newKeyWorker != null && newKeyWorker.IsBusy)
            {
                newKeyWorker.CancelAsync();
            }

            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        /// <summary>
        /// Mode one start: both folders must be non-empty and exist, then the UI values are copied
        /// into fields for the worker.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("请输入导入目录！");
                return;
            }
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录错误！");
                return;
            }
            if (string.IsNullOrEmpty(textBox2.Text))
            {
                MessageBox.Show("请输入导出目录！");
                return;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                MessageBox.Show("导出目录错误！");
                return;
            }

            SetProcedureState(true);
            inPath = textBox1.Text;
            mirPath = textBox3.Text;
            outName = Path.GetFileNameWithoutExtension(textBox1.Text);
            outPath = Path.Combine(textBox2.Text, outName);
            // Cache root for intermediate ETC files; it is independent of the chosen output
            // folder.
            outPath2 = Path.Combine(root_path, "outCaChe");
            isCbJm = cbJm.IsChecked == true;
            errorFileList = new List<string>();
            Util.CheckDir(outPath);
            Util.CreateDir(outPath2);
            var animPath = Path.Combine(inPath, "anim");
            var scenePath = Path.Combine(inPath, "scene");
            // If the input has an anim or scene subfolder, only PNGs under those two are
            // converted; otherwise every PNG under the input is. The extension test is
            // case-insensitive.
            if (Directory.Exists(animPath) || Directory.Exists(scenePath))
            {
                List<string> list = new List<string>();
                if (Directory.Exists(animPath))
                {
                    foreach (var f in Directory.GetFiles(animPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png")))
                    {
                        list.Add(f);
                    }
                }
                if (Directory.Exists(scenePath))
                {
                    foreach (var f in Directory.GetFiles(scenePath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png")))
                    {
                        list.Add(f);
                    }
                }
                pngList = list;
            }
            else
            {
                // This query is lazy, so it is evaluated once by Count below and again when the
                // worker enumerates it.
                pngList = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            }
            // Total count used as the progress maximum for the conversion pass, including files
            // the loop later skips.
            proMaxNum = pngList.Count();
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += DoWork_Handler;
            bgWorker.ProgressChanged += ProgressChanged_Handler;
            bgWorker.RunWorkerCompleted += RunWorkerCompleted_Handler;
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Shows the report as a percentage of proMaxNum rather than the worker's own percentage;
        /// with proMaxNum 200 and report 50 the bar is at 50 and the label reads 25%.
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar1.Maximum = proMaxNum;
            progressBar1.Value = args.ProgressPercentage;
            var aa = args.ProgressPercentage * 100 / progressBar1.Maximum;
            aa = Math.Round(aa, 2);
            // Capped at 99.8, so the label does not reach 100 during a run; SetProcedureState puts
            // it back to 0% when the run ends.
            aa = aa > 99.8 ? 99.8 : aa;
            LabelProgress.Content = aa + "%";
        }
        
        /// <summary>
        /// Builds the command line for the ETC tool, not JSON: fixed RGBA8 and effort options, then
        /// -output, the output cache path and the source PNG path, each passed through
        /// Util.setBlank first.
        /// </summary>
        private string GetEtcToolJson(string cachefile, string usePngPath)
        {
            string js = " -format RGBA8 -errormetric rgba -j 10 -effort 0 -output";
            Util.setBlank(ref cachefile);
            Util.setBlank(ref usePngPath);
            js = js + " " + cachefile + " " + usePngPath;
            return js;
        }
        /// <summary>
        /// Mode one on the worker thread: rebuild modelDic from the config, convert each PNG, copy
        /// the remaining files, then encrypt the output tree if requested.
        /// </summary>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            InitModelInfoXls();
            BackgroundWorker worker = sender as BackgroundWorker;
            var token = cts.Token;
            int file_num = 0;
            //压缩
            Parallel.ForEach(pngList, new ParallelOptions
            {
                MaxDegreeOfParallelism = 4,
                CancellationToken = token
            }, (file, state) =>
            {
                // Skips files inside dot-prefixed folders, such as anim\.git\x.png; skipped files
                // are not counted, so progress can finish below proMaxNum.
                if (Path.GetDirectoryName(file).Contains(@"\."))
                {
                    return;
                }

                // Progress counts files as they enter processing, not as they finish.
                worker.ReportProgress(++file_num);
                var tmpPngPath = file;
                // Companion sheet: anim\a.png pairs with anim\a.plist, which is copied to the
                // output with overwrite whenever it exists.
                var plistPath = tmpPngPath.Replace(".png", ".plist");
                var oldPlistPath = plistPath.Replace(inPath, outPath);
                Util.CheckDir(Path.GetDirectoryName(oldPlistPath));
                if (File.Exists(plistPath))
                {
                    File.Copy(plistPath, oldPlistPath, true);
                }
                var outFilePath = tmpPngPath.Replace(inPath, outPath);
                // A PNG that is already gzipped counts as converted: it is left alone if its
                // output exists, otherwise it is copied unchanged, and the tool never runs on it.
                if (File.Exists(outFilePath) && Util.isGzipped(tmpPngPath))
                {
                    return;
                }
                else if (Util.isGzipped(tmpPngPath))
                {
                    File.Copy(tmpPngPath, outFilePath, true);
                    return;
                }
                // The cache file mirrors the input's relative path under outCaChe, so parallel
                // files never share a cache path.
                string cachefile = tmpPngPath.Replace(inPath, outPath2);
                Util.CheckDir(Path.GetDirectoryName(cachefile));
                // For blend-mode models this writes a black-backed copy to the cache path and
                // returns that path, which the tool then reads instead of the original.
                tmpPngPath = ChangeBendPng(tmpPngPath, cachefile);
                comStr = "_" + Path.GetFileName(cachefile);
                // Cancellation is checked only after the plist copy and the optional redraw, so a
                // cancelled file may still leave those behind.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }
                var dir = Path.GetDirectoryName(cachefile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // The tool writes its output to cachefile, reading from either the original PNG or
                // the redrawn copy at the same path.
                var proc = new Process()
                {
                    StartInfo =
                    {
                        FileName = Path.Combine(root_path, "tools", "EtcTool.exe"),
                        Arguments = GetEtcToolJson(cachefile,tmpPngPath),
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };
                proc.Start();
                // Both outputs are drained, so a full pipe cannot block the tool.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();
                proc.Close();
                // When the tool leaves no cache file, no output is written here, and CopyAllFile
                // later copies the original PNG into that place.
                if (!File.Exists(cachefile))
                {
                    return;
                }
                Util.CheckDir(Path.GetDirectoryName(outFilePath));
                // The ETC result is gzipped into its final output path, and the cache copy is
                // removed.
                GzipFile(cachefile, outFilePath);
                System.IO.File.Delete(cachefile);
            });
            // Must run after conversion: CopyAllFile copies only files missing from outPath, so
            // converted PNGs are kept while other assets and unconverted PNGs are filled in.
            CopyAllFile(inPath);
            if (isCbJm)
            {
                // The encryption pass resets the counter and the maximum to the number of txt,
                // plist, jpg, lua, json and png files now in the output tree.
                file_num = 0;
                IEnumerable<string> tfds = Directory.GetFiles(outPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".txt") || s.ToLower().EndsWith(".plist") || s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".lua") || s.ToLower().EndsWith(".json") || s.ToLower().EndsWith(".png"));
                proMaxNum = tfds.Count();
                var animDir = Path.Combine(outPath, "anim");
                var sceneDir = Path.Combine(outPath, "scene");
                //加密
                Parallel.ForEach(tfds, new ParallelOptions
                {
                    MaxDegreeOfParallelism = 4,
                    CancellationToken = token
                }, (file, state) =>
                {
                    // Unlike the first loop, this tests the whole path, so a file whose own name
                    // starts with a dot is skipped as well.
                    if (file.Contains(@"\."))
                    {
                        return;
                    }
                    // Already encrypted files are left as they are, so a repeated run does not
                    // encrypt them twice.
                    if (Util.isEncrypt(file))
                    {
                        return;
                    }
                    // Inside the output's anim and scene folders, a PNG that Util.isEtcFile
                    // rejects is logged as failed and left unencrypted; PNGs elsewhere are
                    // encrypted whatever their format.
                    if (Path.GetExtension(file) == ".png")
                    {
                        if (file.Contains(animDir) || file.Contains(sceneDir))
                        {
                            if (!Util.isEtcFile(file))
                            {
                                lock (errorFileList)
                                {
                                    errorFileList.Add(file);
                                }
                                return;
                            }
                        }
                    }
                    comStr = "_" + Path.GetFileName(file);
                    string file2 = file;
                    Util.setBlank(ref file2);
                    var proc = new Process();
                    proc.StartInfo.FileName = Path.Combine(root_path, "tools", "CreateSF.exe");
                    // The same path is passed as both source and destination, so the tool encrypts
                    // the file in place with useKey.
                    proc.StartInfo.Arguments = file2 + " " + file2 + " " + useKey;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardInput = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.Start();
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    proc.WaitForExit();
                    proc.Close();
                    worker.ReportProgress(++file_num);
                    return;
                });
            }
        }
        /// <summary>
        /// All UI work is skipped if the window is no longer visible, for example after it was
        /// closed mid-run.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            if (!this.IsVisible)
            {
                return;
            }
            SetProcedureState(false);
            bgWorker.CancelAsync();
            // On a worker error the handler returns before the cache folder is deleted and before
            // any report is written.
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            if (System.IO.Directory.Exists(outPath2))
            {
                System.IO.Directory.Delete(outPath2, true);
            }
            // Failures go into a text file under the working directory, recreated each run with
            // the system default encoding and opened through the shell; without failures the
            // output folder is opened instead.
            if (errorFileList.Count > 0)
            {
                var path = Path.Combine(root_path, "压缩失败列表.txt");
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                    {
                        foreach (var file in errorFileList)
                        {
                            sw.WriteLine("失败:  " + file);
                        }
                        sw.Flush();
                        sw.Close();
                        fs.Close();
                    }
                }
                Process.Start(path);
                MessageBox.Show(string.Format("有{0}张图片压缩失败!", errorFileList.Count), "错误");
            }
            else
            {
                Process.Start(outPath);
                MessageBox.Show("运行成功", "消息");
            }
        }
        /// <summary>
        /// Mirrors every file under path into outPath, except those in dot-prefixed folders.
        /// </summary>
        private void CopyAllFile(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            string[] getpath = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
            foreach (var file in getpath)
            {
                if (Path.GetDirectoryName(file).Contains(@"\."))
                {
                    continue;
                }
                // Maps the file by replacing inPath with outPath inside the path; a file that
                // already exists is never overwritten, which is what preserves converted and
                // encrypted outputs.
                var filePath = file.Replace(inPath, outPath);
                if (!File.Exists(filePath))
                {
                    Util.CheckDir(Path.GetDirectoryName(filePath));
                    File.Copy(file, filePath, false);
                }
            }
        }
        /// <summary>
        /// The parameters shadow the fields of the same names: inPath is the source PNG and outPath
        /// is the cache file to write.
        /// </summary>
        private string ChangeBendPng(string inPath, string outPath)
        {
            string originPath = inPath;
            // Keys come from the file name split on underscores: monster_12_0.png gives monster,
            // 12, 0 and the key monster_12; a name without an underscore returns the original path
            // untouched.
            string[] tmpSp = Path.GetFileNameWithoutExtension(inPath).Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (tmpSp.Length < 2)
            {
                return originPath;
            }
            string keyStr = string.Empty;
            int type = 0;
            // If the second part is not an integer, keyStr stays empty and no dictionary entry can
            // match.
            if (int.TryParse(tmpSp[1], out type))
            {
                keyStr = string.Format("{0}_{1}", tmpSp[0], type);
            }
            if (File.Exists(inPath) && modelDic.TryGetValue(keyStr, out bool value))
            {
                try
                {
                    // Fills a same-size canvas with black, draws the image over it so transparent
                    // pixels come out black, and saves the result to the cache path, which becomes
                    // the returned path.
                    Bitmap bitmap = new Bitmap(inPath, false);
                    Bitmap newBitMap = new Bitmap(bitmap.Width, bitmap.Height);
                    for (int x = 0; x < newBitMap.Width; x++)
                    {
                        for (int y = 0; y < newBitMap.Height; y++)
                        {
                            newBitMap.SetPixel(x, y, System.Drawing.Color.Black);
                        }
                    }
                    Graphics graph = Graphics.FromImage(newBitMap);
                    graph.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.GraphicsUnit.Pixel);
                    newBitMap.Save(outPath);
                    originPath = outPath;
                    graph.Dispose();
                    bitmap.Dispose();
                    newBitMap.Dispose();
                }
                catch (Exception)
                {
                    // Any load, draw or save failure falls back to the original path, so
                    // conversion still runs on the unmodified PNG.
                    return originPath;
                }
            }
            return originPath;
        }
        /// <summary>
        /// Type numbers from cfg_model_info.lua map to file-name prefixes; type 5 has no entry, so
        /// models of that type are never marked.
        /// </summary>
        void InitModeTypeDic()
        {
            modelTypeDic = new Dictionary<int, string>();
            modelTypeDic.Add(1, "player");
            modelTypeDic.Add(2, "monster");
            modelTypeDic.Add(3, "npc");
            modelTypeDic.Add(4, "sfx");
            modelTypeDic.Add(6, "weapon");
            modelTypeDic.Add(7, "shield");
            modelTypeDic.Add(8, "wings");
            modelTypeDic.Add(9, "hair");
            modelTypeDic.Add(10, "mshadow");
        }
        /// <summary>
        /// Rebuilds modelDic from mirPath's cfg_model_info.lua; if the folder or the file is
        /// missing the dictionary stays empty, and ChangeBendPng then redraws nothing.
        /// </summary>
        void InitModelInfoXls()
        {
            modelDic = new Dictionary<string, bool>();
            if (!Directory.Exists(mirPath))
            {
                return;
            }
            string luaPath = Path.Combine(mirPath, @"scripts/game_config/cfg_model_info.lua");
            if (!File.Exists(luaPath))
            {
                return;
            }
            // Read with the system default encoding.
            string luaStr = File.ReadAllText(luaPath, Encoding.Default);
            // Matches only innermost brace blocks, so each Lua table without nested tables is
            // handled as one model entry.
            Regex regex = new Regex(@"\{([^\{\}]+)\}", RegexOptions.IgnoreCase);
            foreach (Match mat in regex.Matches(luaStr))
            {
                string subStr = mat.Groups[1].Value;
                if (string.IsNullOrEmpty(subStr))
                {
                    continue;
                }
                // Each field has to sit on its own line, because only the first pair on each line
                // is read below.
                string[] strs = subStr.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                string tmpId = "";
                string tmpType = "";
                string tmpBlend = "";
                foreach (var item in strs)
                {
                    string newStr = item.Replace("\t", "");
                    newStr = newStr.Replace("\r", "");
                    if (string.IsNullOrWhiteSpace(newStr))
                    {
                        continue;
                    }
                    // Requires a word, an equals sign and a word with no spaces between them, so a
                    // line like id = 12 is ignored.
                    Regex regex2 = new Regex(@"(\w+)=(\w+)", RegexOptions.IgnoreCase);
                    var match2 = regex2.Match(newStr);
                    string keyStr = match2.Groups[1].Value;
                    string valueStr = match2.Groups[2].Value;
                    if (string.IsNullOrEmpty(keyStr) || string.IsNullOrEmpty(valueStr))
                    {
                        continue;
                    }
                    if (keyStr == "id")
                    {
                        tmpId = valueStr;
                    }
                    else if (keyStr == "type")
                    {
                        tmpType = valueStr;
                    }
                    else if (keyStr == "blendmode")
                    {
                        tmpBlend = valueStr;
                    }
                }
                // A block with id=12, type=2 and blendmode=1 adds monster_12; a missing id, a
                // non-numeric or unmapped type, or a blendmode other than 1 or 2 adds nothing.
                if (!string.IsNullOrEmpty(tmpId) && int.TryParse(tmpType, out int typeVal) && modelTypeDic.TryGetValue(typeVal, out string beginStr))
                {
                    if (tmpBlend == "1" || tmpBlend == "2")
                    {
                        var keyStr = beginStr + "_" + tmpId;
                        modelDic[keyStr] = true;
                    }
                }
            }
        }


        /// <summary>
        /// Mode two checks only that both boxes are non-empty, not that the folders exist, and it
        /// does not touch mirPath or the cache folder.
        /// </summary>
        private void BtnCommandClicked2(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("请输入导入路径！");
                return;
            }
            if (string.IsNullOrEmpty(textBox2.Text))
            {
                MessageBox.Show("请输入导出路径！");
                return;
            }
            SetProcedureState(true);
            errorStr = "";
            inPath = textBox1.Text;
            outName = Path.GetFileNameWithoutExtension(textBox1.Text);
            outPath = Path.Combine(textBox2.Text, outName);
            isCbJm = cbJm.IsChecked == true;
            Util.CreateDir(outPath);
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += DoWork_Handler2;
            bgWorker.ProgressChanged += ProgressChanged_Handler;
            bgWorker.RunWorkerCompleted += RunWorkerCompleted_Handler2;
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }
        private void DoWork_Handler2(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            var token = cts.Token;
            int file_num = 0;
            // Fixed options for the PNG re-encoder; the output path follows --output, and the
            // input path comes last.
            string paramsStr = "--force --speed=1 --output ";
            //压缩
            IEnumerable<string> tfds = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
            proMaxNum = tfds.Count();
            Parallel.ForEach(tfds, new ParallelOptions
            {
                MaxDegreeOfParallelism = 4,
                CancellationToken = token
            }, (file, state) =>
            {
                if (Path.GetDirectoryName(file).Contains(@"\."))
                {
                    return;
                }
                string[] tmpSpStr = file.Split(new string[] { inPath }, StringSplitOptions.RemoveEmptyEntries);
                if (tmpSpStr[0] == string.Empty)
                {
                    return;
                }
                string outPngFile = outPath + tmpSpStr[0];
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }
                var dir = Path.GetDirectoryName(outPngFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // setBlank works on copies, so the folder creation above used the unmodified
                // paths.
                string outPngFile2 = outPngFile;
                string file2 = file;
                Util.setBlank(ref outPngFile2);
                Util.setBlank(ref file2);
                var proc = new Process()
                {
                    StartInfo =
            {
                        FileName = Path.Combine(root_path, "tools", "pngquant.exe"),
                        Arguments =paramsStr+ outPngFile2+" "+ file2,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };
                proc.Start();
                // Standard output is drained and standard error is read to the end before waiting,
                // so a full pipe cannot block the tool while this thread waits for it to exit.
                proc.BeginOutputReadLine();
                string errString = proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                proc.Close();
                // The counter advances after the tool exits, so progress here reflects finished
                // files.
                worker.ReportProgress(++file_num);
                return;
            });
            // Copies every file that was not re-encoded, leaving the tool's outputs in place.
            CopyAllFile(inPath);
            if (isCbJm)
            {
                file_num = 0;
                // Encryption pass over the output tree, with the counter and maximum reset to its
                // count of the six encryptable extensions.
                IEnumerable<string> checkFiles2 = Directory.GetFiles(outPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".txt") || s.ToLower().EndsWith(".plist") || s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".lua") || s.ToLower().EndsWith(".json") || s.ToLower().EndsWith(".png"));
                proMaxNum = checkFiles2.Count();
                Parallel.ForEach(checkFiles2, new ParallelOptions
                {
                    MaxDegreeOfParallelism = 4,
                    CancellationToken = token
                }, (file, state) =>
                {
                    if (file.Contains(@"\."))
                    {
                        return;
                    }
                    // Gzipped files, such as mode one's ETC output, are left unencrypted in this
                    // mode.
                    if (Util.isGzipped(file))
                    {
                        return;
                    }
                    string file2 = file;
                    Util.setBlank(ref file2);
                    var proc = new Process();
                    proc.StartInfo.FileName = Path.Combine(root_path, "tools", "CreateSF.exe");
                    proc.StartInfo.Arguments = file2 + " " + file2 + " " + useKey;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardInput = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.Start();
                    // Standard output is collected in the background while standard error is read
                    // to the end on this thread; both are then written to the console.
                    var outTask = proc.StandardOutput.ReadToEndAsync();
                    string errString = proc.StandardError.ReadToEnd();
                    Console.WriteLine("errString" + errString);
                    var strOuput = outTask.Result;
                    Console.WriteLine("strOuput:" + strOuput);
                    proc.WaitForExit();
                    proc.Close();
                    worker.ReportProgress(++file_num);
                    return;
                });
            }
        }
        /// <summary>
        /// Same ending as mode one, without a cache folder or a failure report; the output folder
        /// is opened on success.
        /// </summary>
        private void RunWorkerCompleted_Handler2(object sender, RunWorkerCompletedEventArgs args)
        {
            if (!this.IsVisible)
            {
                return;
            }
            SetProcedureState(false);
            bgWorker.CancelAsync();
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            Process.Start(outPath);
            MessageBox.Show("运行成功", "消息");
        }
        /// <summary>
        /// Mode three requires both folders to exist, and it encrypts without converting anything.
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
            inPath = textBox1.Text;
            outName = Path.GetFileNameWithoutExtension(textBox1.Text);
            outPath = Path.Combine(textBox2.Text, outName);
            SetProcedureState(true);
            newKeyWorker = new BackgroundWorker();
            newKeyWorker.WorkerReportsProgress = true;
            newKeyWorker.WorkerSupportsCancellation = true;
            newKeyWorker.DoWork += DoNewKeyHandler;
            newKeyWorker.ProgressChanged += ProgressChanged_Handler;
            newKeyWorker.RunWorkerCompleted += RunWorkerCompleted_Handler3;
            if (!newKeyWorker.IsBusy)
            {
                newKeyWorker.RunWorkerAsync();
            }

        }
        /// <summary>
        /// Encrypts straight from inPath into outPath, so the input files are left untouched,
        /// unlike the in-place passes of modes one and two.
        /// </summary>
        private void DoNewKeyHandler(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // This local shadows the field and reads the current directory again when the worker
            // runs.
            string root_path = System.Environment.CurrentDirectory;
            var token = cts.Token;
            int file_num = 0;
            IEnumerable<string> tfds = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".txt") || s.ToLower().EndsWith(".plist") || s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".lua") || s.ToLower().EndsWith(".json") || s.ToLower().EndsWith(".png"));
            proMaxNum = tfds.Count();
            //加密
            Parallel.ForEach(tfds, new ParallelOptions
            {
                MaxDegreeOfParallelism = 4,
                CancellationToken = token
            }, (file, state) =>
            {
                if (Path.GetDirectoryName(file).Contains(@"\."))
                {
                    return;
                }
                // The output path is built from the raw file path, before setBlank changes the
                // lambda's copy of file.
                var newfile = file.Replace(inPath, outPath);
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }
                var dir = Path.GetDirectoryName(newfile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                Util.setBlank(ref newfile);
                Util.setBlank(ref file);
                var proc = new Process();
                proc.StartInfo.FileName = Path.Combine(root_path, "tools", "CreateSF.exe");
                proc.StartInfo.Arguments = file + " " + newfile + " " + useKey;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.Start();
                var outTask = proc.StandardOutput.ReadToEndAsync();
                string errString = proc.StandardError.ReadToEnd();
                Console.WriteLine("errString" + errString);
                var strOuput = outTask.Result;
                Console.WriteLine("strOuput:" + strOuput);
                proc.WaitForExit();
                proc.Close();
                // Progress is reported only after the tool exits.
                worker.ReportProgress(++file_num);
                return;
            });
        }

        /// <summary>
        /// Closes any earlier SetPath window so that only one is open, then opens a new one owned
        /// by this window.
        /// </summary>
        private void BtnChangeKeyClicked(object sender, RoutedEventArgs e)
        {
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
        /// On success, CopyAllFile runs only now, after encryption, so encrypted outputs are kept
        /// and every other file is copied in unencrypted.
        /// </summary>
        private void RunWorkerCompleted_Handler3(object sender, RunWorkerCompletedEventArgs args)
        {
            if (!this.IsVisible)
            {
                return;
            }
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            if (string.IsNullOrEmpty(errorStr))
            {
                CopyAllFile(inPath);
                Process.Start(outPath);
                MessageBox.Show("运行成功", "消息");
            }
            else
            {
                MessageBox.Show(errorStr, "错误");
            }
        }

        /// <summary>
        /// Rebuilds the key display: Grid1's first child is removed, the key is reloaded from
        /// settings, and a label holding a clickable link is added that opens the key window.
        /// </summary>
        public void UpdateNewKey()
        {
            if (Grid1.Children.Count > 0)
            {
                Grid1.Children.Remove(Grid1.Children[0]);
            }
            useKey = Util.GetFolderPath("SetPath", "newKey");
            string keyStr = "密钥:默认密码";
            if (!string.IsNullOrEmpty(useKey))
            {
                keyStr = "密钥:" + useKey;
            }
            Label t_Lb = new Label();
            Hyperlink t_Link = new Hyperlink(new Run(keyStr));
            t_Link.Click += new RoutedEventHandler(BtnChangeKeyClicked);
            t_Lb.Content = t_Link;
            Grid1.Children.Add(t_Lb);
        }
        /// <summary>
        /// Returns every start offset of pattern in data, overlapping ones included: data 1,1,1
        /// with pattern 1,1 gives 0 and 1. Empty data, or data shorter than the pattern, gives an
        /// empty list.
        /// </summary>
        public static List<int> indexOf(byte[] data, byte[] pattern)
        {
            var result = new List<int>();
            if (data.Length == 0 || data.Length < pattern.Length)
            {
                return result;
            }
            var lastIndex = data.Length - pattern.Length;
            bool isFound = false;
            for (int i = 0; i <= lastIndex; i++)
            {
                int j = 0;
                // The loop compares bytes until j reaches the pattern length; only then is isFound
                // set to true, which also ends the loop. A mismatch breaks out first and leaves
                // isFound false.
                while (j < pattern.Length || !(isFound = j == pattern.Length))
                {
                    if (data[i + j] != pattern[j])
                    {
                        break;
                    }
                    j++;
                }
                if (isFound)
                {
                    isFound = false;
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the whole file into memory, gzips it with CompressBytes, and writes the result,
        /// replacing any existing file at outFilePath.
        /// </summary>
        private void GzipFile(string inFilePath, string outFilePath)
        {
            FileStream sourceFile = new FileStream(inFilePath, FileMode.Open);
            byte[] data = new byte[sourceFile.Length];
            sourceFile.Read(data, 0, data.Length);
            sourceFile.Close();
            var compressedData = CompressBytes(data);
            using (var ms = new FileStream(outFilePath, FileMode.Create, FileAccess.Write))
            {
                ms.Write(compressedData, 0, compressedData.Length);
            }
        }

        // gzip压缩
        public static byte[] CompressBytes(byte[] bytes)
        {
            // The GZipStream is disposed before ToArray so that its final block and trailer are
            // written; MemoryStream.ToArray still works after the stream is closed.
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Compress))
                {
                    compressedzipStream.Write(bytes, 0, bytes.Length);
                }
                return ms.ToArray();
            }
        }

        // gzip解压缩
        public static byte[] Decompress(byte[] bytes)
        {
            // Reverse of CompressBytes: inflates a complete gzip buffer into a new byte array.
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (MemoryStream outBuffer = new MemoryStream())
                    {
                        compressedzipStream.CopyTo(outBuffer);
                        return outBuffer.ToArray();
                    }
                }
            }
        }
    }
}
