/*
 * Packs folders of numbered PNG images into sprite-sheet atlases by running an external packer,
 * then writes JSON configs describing them. The command button checks the input and output
 * directories, collects each subfolder that holds PNGs and starts a BackgroundWorker.
 * TjWork_Handler picks a bucket size for each folder, either from the text box or from
 * CalcAtlasNum. PackPlist then copies the images into numbered bucket folders under __temp__ and
 * runs tools\CallPython.exe on up to four buckets at once, after which ChangePlisId prefixes the
 * frame keys. SplitAllPng hands every .plist under the output to PackAnim, and the completion
 * handler writes three config files and reports the result; the dictionaries, errorStr, maxFile
 * and the paths are fields filled on the worker thread and read afterwards on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Drawing;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace WpfApp1
{
    /// <summary>
    /// mapTools.xaml 的交互逻辑
    /// </summary>
    public partial class mapTools : Window
    {
        /// <summary>
        /// Root chosen in textBox1; PackPlist strips this prefix plus a backslash from each folder
        /// path to get its relative name, so it must be set before the worker starts.
        /// </summary>
        private string inPath;
        /// <summary>
        /// Output root: receives the per-folder atlas directories, the __temp__ bucket tree and the
        /// three config files.
        /// </summary>
        private string outPath;

        /// <summary>
        /// Key under which Util saves and restores the last input and output folders for this
        /// window.
        /// </summary>
        private const string FolderName = "mapTools";
        /// <summary>
        /// Atlas id to images per bucket for each packed folder, serialized to
        /// sceneAtlasSplitConfigs.txt; the three scene dictionaries are rebuilt at the start of
        /// each run.
        /// </summary>
        private Dictionary<string, int> sceneAtlasSplitDic;
        private Dictionary<string, string> sceneAtlasFormatDic;
        private List<string> outDirList;
        /// <summary>
        /// Set by packing threads when the packer prints "pictureTooBig"; cleared per run and shown
        /// by the completion handler instead of the success message.
        /// </summary>
        private string errorStr;
        private Dictionary<string, string> sceneSpriteDic;
        /// <summary>
        /// Relative folder path to atlas id string, filled once by InitAtlasDic.
        /// </summary>
        private Dictionary<string, string> atlasDic;

        /// <summary>
        /// Progress bar maximum used by ProgressChanged_Handler; set per folder to file count
        /// divided by bucket size, reset to 100 by SetProcedureState.
        /// </summary>
        private int maxFile = 100;
        /// <summary>
        /// Images per bucket typed by the user; 0, which is also what an unparsable entry gives,
        /// means compute it per folder with CalcAtlasNum.
        /// </summary>
        private int tjCount;

        public mapTools()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
            // Restores the previously saved folders; InitAtlasDic must run here because PackPlist
            // reads atlasDic.
            this.textBox1.Text = Util.GetFolderPath(FolderName, "input");
            this.textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalOut");
            this.InitAtlasDic();
        }

        private void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Brings back the launching window when this one closes, if one was registered.
            if (Util.mainScene != null) Util.mainScene.Show();
        }


        /// <summary>
        /// Shows a folder picker starting at input_dir and returns the chosen path, or input_dir
        /// unchanged if the dialog is cancelled.
        /// </summary>
        public string GetButton_Click(string input_dir)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            PresentationSource source = PresentationSource.FromVisual(this);
            dialog.Description = "请选择文件夹";
            string path = input_dir;
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = path;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = dialog.SelectedPath;
            }
            return path;
        }

        private void btnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            this.comboBox1.Items.Clear();
            this.textBox1.Text = GetButton_Click(this.textBox1.Text);
        }

        private void btnOutFileClicked(object sender, RoutedEventArgs e)
        {
            this.textBox2.Text = GetButton_Click(this.textBox2.Text);
        }

        /// <summary>
        /// Resets progress to 0 of 100; true disables the command button for a run, false enables
        /// it again.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            maxFile = 100;
            this.progressBar.Maximum = 100;
            this.progressBar.Value = 0;
            this.LabelProgress.Content = "0%";
            if (state)
            {
                this.btn_command.IsEnabled = false;
            }
            else
            {
                this.btn_command.IsEnabled = true;
            }
        }

        private void btnCommandClicked(object sender, RoutedEventArgs e)
        {
            // Both directories must exist before anything is saved or started.
            if (!Directory.Exists(textBox1.Text))
            {
                System.Windows.MessageBox.Show("请选择导入目录！", "提示");
                return;
            }

            if (!Directory.Exists(textBox2.Text))
            {
                System.Windows.MessageBox.Show("请选择导出目录！", "提示");
                return;
            }

            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);

            inPath = textBox1.Text;
            outPath = textBox2.Text;
            errorStr = null;

            // A failed parse leaves tjCount at 0, which selects automatic bucket sizing.
            int.TryParse(this.textbox_var.Text, out tjCount);

            Util.CheckDir(outPath);

            outDirList = new List<string>();
            // Subdirectories at every depth below inPath, but not inPath itself; only those with
            // at least one .png directly inside are kept, and each is packed as one atlas folder.
            string[] outDirs = Directory.GetDirectories(inPath, "*.*", SearchOption.AllDirectories);
            foreach (var dirPath in outDirs)
            {
                int count = Directory.GetFiles(dirPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png")).Count();
                if (count <= 0) continue;
                outDirList.Add(dirPath);
            }

            if (outDirList.Count <= 0)
            {
                System.Windows.MessageBox.Show("未找到图片！", "提示");
                return;
            }
            SetProcedureState(true);

            // ProgressChanged and RunWorkerCompleted are raised on the UI thread that started the
            // worker, so their handlers may touch controls; DoWork runs on a pool thread.
            BackgroundWorker worker = new BackgroundWorker();
            //indicate whether it report progress
            worker.WorkerReportsProgress = true;
            
            worker.WorkerSupportsCancellation = true;

            // register the work method of the backgroundworker
            worker.DoWork += new DoWorkEventHandler(TjWork_Handler);
            worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);

            // register the completed method
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunTjCompleted_Handler);

            if (worker.IsBusy != true)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// ProgressPercentage carries a count of finished buckets rather than a percent; e.g.
        /// maxFile 4 and a count of 3 gives 3*100/4 = 75%, and the label is capped at 100.
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            this.progressBar.Maximum = maxFile;
            this.progressBar.Value = args.ProgressPercentage;
            double percent = args.ProgressPercentage * 100 / this.progressBar.Maximum;
            percent = Math.Round(percent, 2);
            percent = percent > 100 ? 100 : percent;
            this.LabelProgress.Content = percent + "%";
        }

        /// <summary>
        /// Builds the single argument string for CallPython.exe with fields joined by "&amp;&amp;",
        /// e.g. cName "2" gives "function&amp;&amp;Packer&amp;&amp;2&amp;&amp;&lt;bucket
        /// dir&gt;&amp;&amp;&lt;output dir&gt;&amp;&amp;0#0#0#0#1"; both paths pass through
        /// Util.setBlank first.
        /// </summary>
        private string GetPythonArgs(string cName, string packPath, string outStr)
        {
            Util.setBlank(ref packPath);
            Util.setBlank(ref outStr);
            string function = "Packer";
            string inStr = "0#0#0#0#1";
            string pythonJson = "function&&" + function + "&&" + cName + "&&" + packPath + "&&" + outStr + "&&" + inStr;
            return pythonJson;

        }

        private void TjWork_Handler(object sender, DoWorkEventArgs args)
        {
            // Estimates how many images fit one atlas by summing pixel areas until they reach max
            // (2,560,000) and keeping the smallest run length seen, capped at 500. Example:
            // 1024x1024 images (1,048,576 each) reach 3,145,728 on the third, so result becomes 2
            // and the third image starts a new run. If the total never reaches max, the result
            // stays 500.
            int CalcAtlasNum(IEnumerable<string> filesList)
            {
                const long max = 256 * 10000;
                double count = 0;
                int fileNum = 0;
                int result = 500;
                foreach (var i in filesList)
                {
                    System.Drawing.Image img;
                    try
                    {
                        img = System.Drawing.Image.FromFile(i);
                    }
                    catch (Exception)
                    {
                        // Files that cannot be loaded as images are skipped and do not count.
                        continue;
                    }
                    using (img)
                    {
                        try
                        {
                            int curWidth = img.Width;
                            int curHeight = img.Height;

                            // Images larger than 2048 on both sides are left out of the estimate.
                            if (curWidth > 2048 && curHeight > 2048)
                            {
                                continue;
                            }

                            // For images over 260 on both sides, the area comes from the Rect
                            // returned by ImageLibraries.GetRectInfo instead of the full size.
                            if (curWidth > 260 && curHeight > 260)
                            {
                                using (Bitmap source = new Bitmap(i))
                                {
                                    Rect rect = ImageLibraries.GetRectInfo(source);
                                    curWidth = (int)rect.Width;
                                    curHeight = (int)rect.Height;
                                }
                            }

                            int cur_count = curWidth * curHeight;
                            count += cur_count;

                            // When the running area reaches max, the images counted before this
                            // one form a run, and the current image's area seeds the next run. A
                            // single image at or above max with fileNum 0 (e.g. 2048x1300 =
                            // 2,662,400) sets result to 0, which makes the caller skip the folder.
                            if (count >= max)
                            {
                                if (fileNum < result)
                                {
                                    result = fileNum;
                                }
                                count = cur_count;
                                fileNum = 0;
                            }
                            ++fileNum;

                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
                return result > 500 ? 500 : result;
            }

            // Fresh dictionaries each run, so the config files describe only the folders packed
            // this time.
            sceneAtlasSplitDic = new Dictionary<string, int>();
            sceneAtlasFormatDic = new Dictionary<string, string>();
            sceneSpriteDic = new Dictionary<string, string>();

            foreach (var item in outDirList)
            {
                IEnumerable<string> filesList = Directory.GetFiles(item, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png"));

                int splitCount = 0;
                // A user-supplied bucket size applies to every folder; otherwise each folder gets
                // its own estimate.
                if (tjCount > 0)
                {
                    splitCount = tjCount;
                }
                else
                {
                    splitCount = CalcAtlasNum(filesList);
                }

                if (splitCount == 0)
                {
                    continue;
                }

                // Progress maximum for this folder by integer division; e.g. 120 images with
                // buckets of 50 gives 2.
                maxFile = filesList.Count() / splitCount;
                PackPlist(item, filesList, splitCount, sender);

            }

            // Runs once after all folders are packed, over every .plist in the output tree.
            SplitAllPng();

            // The last folder's bucket folders are removed only after all packing and
            // post-processing has finished.
            string tempDir = Path.Combine(outPath, "__temp__");
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
        }

        private void PackPlist(string inDirPath, IEnumerable<string> filesList, int tjCount, object sender)
        {
            // All folders share this __temp__ root; it is created here if missing and deleted only
            // at the end of TjWork_Handler.
            string tempDir = Path.Combine(outPath, "__temp__");
            Util.CreateDir(tempDir);

            //1. 先分文件夹
            Dictionary<string, bool> subDirDic = new Dictionary<string, bool>();
            foreach (var item in filesList)
            {
                int index;
                // Only images whose file name is an integer are packed, into bucket index /
                // tjCount; e.g. "123.png" with tjCount 50 goes to __temp__\2. Other names are
                // ignored.
                if (int.TryParse(Path.GetFileNameWithoutExtension(item), out index))
                {
                    int v = index / tjCount;
                    string subDir = Path.Combine(tempDir, v.ToString());
                    Util.CheckDir(subDir);
                    File.Copy(item, Path.Combine(subDir, Path.GetFileName(item)));
                    subDirDic[subDir] = true;
                }
            }

            //2.执行python
            string outputDirName = inDirPath.Replace(this.inPath + "\\", "");
            var plistDirName = outputDirName.Replace("\\", "_");
            string output_path = Path.Combine(outPath, outputDirName);
            Util.CreateDir(output_path);

            // Folders missing from atlasDic, or mapped to "0", get id "10000"; folders sharing an
            // id overwrite each other's entries in the three dictionaries.
            atlasDic.TryGetValue(outputDirName, out string atlasId);
            if (atlasId == null || atlasId == "0") atlasId = "10000";

            // For "Wood\Tilesc" (id "15") this records the bucket size, the pattern
            // "scene/Wood/Tilesc/%d" and the sprite pattern "Wood_Tilesc_%06d.png".
            sceneAtlasSplitDic[atlasId] = tjCount;
            sceneAtlasFormatDic[atlasId] = "scene/" + outputDirName.Replace("\\", "/") + "/%d";
            sceneSpriteDic[atlasId] = plistDirName + "_%06d.png";

            BackgroundWorker worker = sender as BackgroundWorker;
            int file_num = 0;
            var root_path = Environment.CurrentDirectory;

            var cts = new CancellationTokenSource();
            var pling = cts.Token;

            // Each bucket folder is packed by its own CallPython.exe process, at most four at a
            // time; file_num counts finished buckets for the progress report, empty ones included.
            Parallel.ForEach(subDirDic, new ParallelOptions()
            {
                MaxDegreeOfParallelism = 4, // 并行最大数
                CancellationToken = pling   // 取消机制，中止循环
            },
            (file, state) =>
            {
                string dirKey = file.Key;
                // A bucket folder with no files is counted as done without running the packer.
                if (Directory.GetFiles(dirKey).Length == 0)
                {
                    ++file_num;
                    worker.ReportProgress(file_num);
                    return;
                }

                // The bucket number becomes the packer's name argument, so this bucket's plist is
                // expected at <output_path>\<number>.plist.
                string cName = Path.GetFileName(file.Key);
                string strArgs = this.GetPythonArgs(cName, dirKey, output_path);
                Process exep = new Process();
                exep.StartInfo.FileName = Path.Combine(root_path, "tools\\CallPython.exe");
                exep.StartInfo.Arguments = strArgs;
                Console.WriteLine("exep.StartInfo.Arguments === " + exep.StartInfo.Arguments);
                exep.StartInfo.CreateNoWindow = true;
                exep.StartInfo.UseShellExecute = false;
                exep.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息
                exep.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息
                exep.StartInfo.RedirectStandardError = true;//重定向标准错误输出
                exep.Start();//启动程序
                // Standard error is drained asynchronously while standard output is read to the
                // end here, so the child cannot block on a full error pipe; the exit wait comes
                // after the read.
                exep.BeginErrorReadLine();
                string resultString = exep.StandardOutput.ReadToEnd();
                Console.WriteLine("resultString ==== " + resultString);

                // Any bucket reporting "pictureTooBig" makes the final message an error, though
                // the remaining buckets are still packed.
                if (resultString.Contains("pictureTooBig"))
                {
                    this.errorStr = "图片过大, 打包失败";
                }

                exep.WaitForExit();
                exep.Close();

                // 构建一个完整的plist文件, 合并散图到plist文件
                string plist_json_path = Path.Combine(output_path, cName + ".plist");
                // Runs after the packer has exited, so the plist it wrote can be rewritten in
                // place.
                ChangePlisId(plist_json_path, plistDirName);

                ++file_num;
                worker.ReportProgress(file_num);

            }
            );
        }

        /// <summary>
        /// Rewrites frame names in a plist: under the root's dict, the first nested dict holds
        /// alternating key and value elements, and each key without "_" gets plistDirName and "_"
        /// put in front, e.g. "7.png" becomes "Wood_Tilesc_7.png". Exceptions, such as from a
        /// missing file, are swallowed silently.
        /// </summary>
        private void ChangePlisId(string plistPath, string plistDirName)
        {
            try
            {
                XElement xElement = XDocument.Load(plistPath).Root;
                XElement xDict = xElement.Element("dict");
                xDict.Elements().Last().Elements();
                XElement xKey = xDict.Element("key");

                System.Collections.Generic.IEnumerable<XElement> dictList = xDict.Element("dict").Elements();

                int i = 0;
                foreach (var item in dictList)
                {
                    // Even positions are the key elements; odd ones are the frame dicts they name.
                    if (i % 2 == 0)
                    {
                        // The underscore check stops names that already carry a prefix from being
                        // prefixed again.
                        if (!item.Value.Contains("_"))
                        {
                            item.Value = plistDirName + "_" + item.Value;
                        }
                    }
                    ++i;
                }

                xElement.Save(plistPath);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes every .plist found anywhere under outPath, including any left from earlier runs,
        /// to PackAnim.DisposPng, four at a time.
        /// </summary>
        private void SplitAllPng()
        {
            string[] plistPaths = Directory.GetFiles(outPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".plist")).ToArray();

            var cts = new CancellationTokenSource();
            var pling = cts.Token;

            Parallel.ForEach(plistPaths, new ParallelOptions()
            {
                MaxDegreeOfParallelism = 4, // 并行最大数
                CancellationToken = pling   // 取消机制，中止循环
            },
                (file, state) =>
                {
                    // A new PackAnim for each file, so the parallel calls share no instance.
                    PackAnim tool = new PackAnim();
                    tool.DisposPng(file);
                }
            );
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends, whether or not it threw.
        /// </summary>
        private void RunTjCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            this.SetProcedureState(false);

            // The config files are written before the error checks, so they are produced even when
            // the run failed.
            this.SaveMapNum();

            if (args.Error != null)
            {
                // An exception thrown in TjWork_Handler arrives here, and its innermost message is
                // shown.
                System.Windows.MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            if (!string.IsNullOrEmpty(errorStr))
            {
                System.Windows.MessageBox.Show(errorStr, "错误");
                return;
            }
            System.Windows.MessageBox.Show("打包完成", "错误");
        }

        /// <summary>
        /// Maps each atlas folder path, relative to the input root, to its atlas id; keys for the
        /// themed sets use a backslash to match the relative names PackPlist builds. Add throws on
        /// a duplicate key.
        /// </summary>
        private void InitAtlasDic()
        {
            this.atlasDic = new Dictionary<string, string>();
            atlasDic.Add("Tilesc", "0");
            atlasDic.Add("Tiles30c", "1");
            atlasDic.Add("Tiles5c", "2");
            atlasDic.Add("SmTilesc", "3");
            atlasDic.Add("Housesc", "4");
            atlasDic.Add("Cliffsc", "5");
            atlasDic.Add("Dungeonsc", "6");
            atlasDic.Add("Innersc", "7");
            atlasDic.Add("Furnituresc", "8");
            atlasDic.Add("Wallsc", "9");
            atlasDic.Add("SmObjectsc", "10");
            atlasDic.Add("Animationsc", "11");
            atlasDic.Add("Object1c", "12");
            atlasDic.Add("Object2c", "13");
            atlasDic.Add("Custom", "14");
            atlasDic.Add("Wood\\Tilesc", "15");
            atlasDic.Add("Wood\\Tiles30c", "16");
            atlasDic.Add("Wood\\Tiles5c", "17");
            atlasDic.Add("Wood\\SmTilesc", "18");
            atlasDic.Add("Wood\\Housesc", "19");
            atlasDic.Add("Wood\\Cliffsc", "20");
            atlasDic.Add("Wood\\Dungeonsc", "21");
            atlasDic.Add("Wood\\Innersc", "22");
            atlasDic.Add("Wood\\Furnituresc", "23");
            atlasDic.Add("Wood\\Wallsc", "24");
            atlasDic.Add("Wood\\SmObjectsc", "25");
            atlasDic.Add("Wood\\Animationsc", "26");
            atlasDic.Add("Wood\\Object1c", "27");
            atlasDic.Add("Wood\\Object2c", "28");
            atlasDic.Add("Wood\\Custom", "29");
            atlasDic.Add("Sand\\Tilesc", "30");
            atlasDic.Add("Sand\\Tiles30c", "31");
            atlasDic.Add("Sand\\Tiles5c", "32");
            atlasDic.Add("Sand\\SmTilesc", "33");
            atlasDic.Add("Sand\\Housesc", "34");
            atlasDic.Add("Sand\\Cliffsc", "35");
            atlasDic.Add("Sand\\Dungeonsc", "36");
            atlasDic.Add("Sand\\Innersc", "37");
            atlasDic.Add("Sand\\Furnituresc", "38");
            atlasDic.Add("Sand\\Wallsc", "39");
            atlasDic.Add("Sand\\SmObjectsc", "40");
            atlasDic.Add("Sand\\Animationsc", "41");
            atlasDic.Add("Sand\\Object1c", "42");
            atlasDic.Add("Sand\\Object2c", "43");
            atlasDic.Add("Sand\\Custom", "44");
            atlasDic.Add("Snow\\Tilesc", "45");
            atlasDic.Add("Snow\\Tiles30c", "46");
            atlasDic.Add("Snow\\Tiles5c", "47");
            atlasDic.Add("Snow\\SmTilesc", "48");
            atlasDic.Add("Snow\\Housesc", "49");
            atlasDic.Add("Snow\\Cliffsc", "50");
            atlasDic.Add("Snow\\Dungeonsc", "51");
            atlasDic.Add("Snow\\Innersc", "52");
            atlasDic.Add("Snow\\Furnituresc", "53");
            atlasDic.Add("Snow\\Wallsc", "54");
            atlasDic.Add("Snow\\SmObjectsc", "55");
            atlasDic.Add("Snow\\Animationsc", "56");
            atlasDic.Add("Snow\\Object1c", "57");
            atlasDic.Add("Snow\\Object2c", "58");
            atlasDic.Add("Snow\\Custom", "59");
            atlasDic.Add("Forest\\Tilesc", "60");
            atlasDic.Add("Forest\\Tiles30c", "61");
            atlasDic.Add("Forest\\Tiles5c", "62");
            atlasDic.Add("Forest\\SmTilesc", "63");
            atlasDic.Add("Forest\\Housesc", "64");
            atlasDic.Add("Forest\\Cliffsc", "65");
            atlasDic.Add("Forest\\Dungeonsc", "66");
            atlasDic.Add("Forest\\Innersc", "67");
            atlasDic.Add("Forest\\Furnituresc", "68");
            atlasDic.Add("Forest\\Wallsc", "69");
            atlasDic.Add("Forest\\SmObjectsc", "70");
            atlasDic.Add("Forest\\Animationsc", "71");
            atlasDic.Add("Forest\\Object1c", "72");
            atlasDic.Add("Forest\\Object2c", "73");
            atlasDic.Add("Forest\\Custom", "74");
        }

        /// <summary>
        /// Writes the three dictionaries as indented JSON text files in outPath, replacing any
        /// earlier copies: bucket sizes, atlas path patterns and sprite name patterns, each keyed
        /// by atlas id.
        /// </summary>
        private void SaveMapNum()
        {
            string json5 = JsonConvert.SerializeObject(this.sceneAtlasSplitDic, Formatting.Indented);
            string outputPath = Path.Combine(this.outPath, "sceneAtlasSplitConfigs.txt");

            if (File.Exists(outputPath))
            {
                File.Delete(outputPath);
            }

            StreamWriter sw = new StreamWriter(new FileStream(outputPath, FileMode.Create));
            sw.WriteLine(json5);
            sw.Close();
            sw.Close();


            string json6 = JsonConvert.SerializeObject(this.sceneAtlasFormatDic, Formatting.Indented);
            string outputPath6 = Path.Combine(this.outPath, "sceneAtlasFormatConfigs.txt");

            if (File.Exists(outputPath6))
            {
                File.Delete(outputPath6);
            }

            FileStream sw6fs = new FileStream(outputPath6, FileMode.Create);
            StreamWriter sw6 = new StreamWriter(sw6fs);
            sw6.WriteLine(json6);
            sw6.Close();
            sw6fs.Close();

            string json7 = JsonConvert.SerializeObject(this.sceneSpriteDic, Formatting.Indented);
            string outputPath7 = Path.Combine(this.outPath, "sceneSpriteFormatConfigs.txt");

            if (File.Exists(outputPath7))
            {
                File.Delete(outputPath7);
            }

            StreamWriter sw7 = new StreamWriter(new FileStream(outputPath7, FileMode.Create));
            sw7.WriteLine(json7);
            sw7.Close();
            sw7.Close();
        }
    }
}
