/*
 * Scans a client folder for .plist atlas files and turns what they contain into split-count config
 * files: one for scene maps and one for models and effects. Each Out button checks the input
 * folder and saves both paths. It then lists the .plist files under the scene or anim subfolder
 * into filesList, sets the progress maximum and starts a BackgroundWorker. outPath and filesList
 * are set on the UI thread before the worker reads them. The scene worker reads each plist through
 * ReadPlistFileCount and keeps the highest count per map id, then writes all three tables as JSON.
 * The anim worker uses only file names, keyed by model type, number and action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Data;
using System.Xml;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace WpfApp1
{
    public partial class OutAtlasSplit
    {

        /// <summary>
        /// Key under which Util keeps this window's input and output folders, shared by the
        /// constructor and SaveVersions.
        /// </summary>
        private const string FolderName = "OutAtlasSplit";

        /// <summary>
        /// Maps the first underscore-separated part of an anim file name to the number written as
        /// the first field of each ModelAtlasSplitConfigs line; names missing from this table are
        /// skipped.
        /// </summary>
        private Dictionary<string, int> modelTypeDic;

        private string inPath;
        private string outPath;
        /// <summary>
        /// Set by an Out handler and enumerated twice: once by Count() for the progress maximum and
        /// again by the worker, each time re-running the Where over the array that GetFiles
        /// returned.
        /// </summary>
        private IEnumerable<string> filesList;

        public OutAtlasSplit()
        {
            InitializeComponent();
            // The input slot is read with the extra "generalDev" argument, and SaveVersions passes
            // the same argument, so the two calls must stay in step.
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev", "");
            textBox2.Text = Util.GetFolderPath(FolderName, "output");
            // Must run before any anim export, since worker2Handler looks prefixes up in
            // modelTypeDic.
            InitNameType();
        }


        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text, "generalDev");
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }
        void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = folderDialog.SelectedPath;
            }
        }

        void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Runs as the window closes and shows the main window again when Util.mainScene is set.
        /// </summary>
        void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }



        void InitNameType()
        {
            modelTypeDic = new Dictionary<string, int>();

            modelTypeDic.Add("monster", 2);
            modelTypeDic.Add("sfx", 4);
            modelTypeDic.Add("npc", 3);
            modelTypeDic.Add("hair", 9);
            modelTypeDic.Add("player", 1);
            modelTypeDic.Add("weapon", 6);
            modelTypeDic.Add("wings", 8);
            modelTypeDic.Add("shield", 7);
        }

        /// <summary>
        /// Resets the bar and label to zero in both cases; gridMask is shown while a worker runs
        /// and hidden again by the completion handlers.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar.Value = 0;
            LabelProgress.Content = "0%";
            if (state)
            {
                gridMask.Visibility = Visibility.Visible;
            }
            else
            {
                gridMask.Visibility = Visibility.Hidden;

            }
        }

        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar.Value = args.ProgressPercentage;
            // Percentage of files done: with Maximum 8 and progress 3, 300 / 8.0 gives 37.5, shown
            // as "37.50%"; values under ten keep a leading zero, as in "05.00%".
            double d = args.ProgressPercentage * 100 / progressBar.Maximum;
            d = Math.Round(d, 2) > 100 ? 100 : Math.Round(d, 2);
            string s = string.Format("{0:00.00}%", d);
            LabelProgress.Content = s;
        }

        private void OutClick1(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("客户端路径错误!", "提示");
                return;
            }
            string scenePath = Path.Combine(textBox1.Text, "scene");
            if (!Directory.Exists(scenePath))
            {
                MessageBox.Show(scenePath + "不存在!", "提示");
                return;
            }
            Util.CheckDir(textBox2.Text);
            SetProcedureState(true);
            SaveVersions();
            outPath = textBox2.Text;
            // Keeps files ending in .plist in any letter case at any depth under the scene folder.
            filesList = System.IO.Directory.GetFiles(scenePath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".plist"));
            // The bar counts files, so the handler can turn each reported index into a percentage.
            progressBar.Maximum = filesList.Count();
            BackgroundWorker asyncTask = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            asyncTask.DoWork += worker1Handler;
            asyncTask.RunWorkerCompleted += worker1Completed;
            asyncTask.ProgressChanged += ProgressChanged_Handler;
            asyncTask.RunWorkerAsync();
        }

        /// <summary>
        /// Runs off the UI thread. It groups plist files by name prefix into three tables keyed by
        /// map id and writes them as sceneAtlasSplitConfigs.txt.
        /// </summary>
        private void worker1Handler(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker helperBW = sender as BackgroundWorker;
            Dictionary<string, Dictionary<string, int>> dics = new Dictionary<string, Dictionary<string, int>>();
            dics["Objects"] = new Dictionary<string, int>();
            dics["SmTiles"] = new Dictionary<string, int>();
            dics["Tiles"] = new Dictionary<string, int>();
            int index = 0;
            foreach (var file in filesList)
            {
                string fileNamePath = Path.GetFileNameWithoutExtension(file);
                // Splits names like "tiles12_3" into prefix "tiles", map id "12" and alt id "3"; a
                // name that does not match leaves all three empty.
                Regex regex = new Regex(@"(\D+)(\d+)_(\d+)", RegexOptions.IgnoreCase);
                Match match = regex.Match(fileNamePath);
                var fileName = match.Groups[1].Value;
                var mapId = match.Groups[2].Value;
                var altId = match.Groups[3].Value;
                // A result of 0 means the plist could not be read or had no numbered frames, so
                // the file leaves the tables unchanged.
                var count = ReadPlistFileCount(file, altId);
                if(count != 0)
                {
                    string fileType = "";
                    // The prefix is compared exactly in lower case, because IgnoreCase only
                    // affects the regex; a file named "Tiles3_0" gets no category and is skipped.
                    if (fileName == "obj")
                    {
                        fileType = "Objects";
                    }
                    else if (fileName == "smtiles")
                    {
                        fileType = "SmTiles";
                    }
                    else if(fileName == "tiles")
                    {
                        fileType = "Tiles";
                    }
                    if (string.IsNullOrEmpty(fileType))
                    {
                        continue;
                    }
                    int currCount;
                    // Several plists can share one map id, and the largest count wins: tiles12_0
                    // giving 4 and tiles12_1 giving 6 leave Tiles["12"] at 6.
                    if (dics[fileType].TryGetValue(mapId, out currCount))
                    {
                        if (currCount > count)
                        {
                            count = currCount;
                        }
                    }
                    dics[fileType][mapId] = count;
                }
                // Reports the zero-based position of the file just handled.
                helperBW.ReportProgress(index++);
            }
            // Each table is rebuilt by inserting its entries in ascending numeric order of map id.
            dics["Objects"] = SortDic(dics["Objects"]);
            dics["SmTiles"] = SortDic(dics["SmTiles"]);
            dics["Tiles"] = SortDic(dics["Tiles"]);            
            // When no category got an entry, only the message is shown and no file is written.
            if(dics["Objects"].Count == 0 && dics["SmTiles"].Count == 0 && dics["Tiles"].Count == 0)
            {
                MessageBox.Show("没有地图分割!", "提示");
                return;
            }
            // This local shadows the field; this.outPath is the chosen output folder.
            var outPath = Path.Combine(this.outPath, "sceneAtlasSplitConfigs.txt");
            using (FileStream objectFileStream = new FileStream(outPath, FileMode.Create))
            {
                StreamWriter objectStreamWriter = new StreamWriter(objectFileStream);
                // Produces an object with the keys Objects, SmTiles and Tiles, each mapping a map
                // id string to its count, such as "Tiles": { "12": 6 }.
                var json = JsonConvert.SerializeObject(dics, Newtonsoft.Json.Formatting.Indented);
                objectStreamWriter.WriteLine(json);
                objectStreamWriter.Flush();
                objectStreamWriter.Close();
                objectFileStream.Close();
            }
            // Opens the written file with the program associated with .txt.
            Process.Start(outPath);
        }

        private void worker1Completed(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
        }

        /// <summary>
        /// Returns a count from the frame names in one plist. With alt id 0 or none, it returns the
        /// highest trailing frame number plus one. With any other alt id, it returns the first
        /// trailing frame number divided by that alt id, rounded down.
        /// </summary>
        private int ReadPlistFileCount(string path, string altId)
        {
            double ret = -1;
            try
            {
                var doc = XDocument.Load(path);
                var root = doc.Root;
                // Expects the plist root to hold a dict whose first nested dict lists frames as
                // alternating key and value elements.
                XElement xmlFramesDic = root.Element("dict");
                XElement xmlData = xmlFramesDic.Element("key");
                IEnumerable<XElement> xmlFrames = xmlFramesDic.Element("dict").Elements(); //we get the data dic, then skip one element to jump over 'frames' key;

                double altIdNum = 0;
                double result;
                // An alt id that is empty or does not parse leaves altIdNum at 0, which selects
                // the highest-number mode.
                if(!string.IsNullOrEmpty(altId) && double.TryParse(altId, out result))
                {
                    altIdNum = result;
                }

                int index = 0;
                string frameKey = string.Empty;
                foreach (var frame in xmlFrames)
                {
                    // Even positions are frame-name keys; odd positions are the per-frame value
                    // dicts, which are not examined.
                    if (index % 2 == 0)
                    {
                        frameKey = frame.Value;
                        // From a frame key such as "tiles12_7" this captures "7"; keys without
                        // that shape are ignored.
                        Regex regex = new Regex(@"\D+\d+_(\d+)", RegexOptions.IgnoreCase);
                        Match match = regex.Match(frameKey);
                        var vaueId = match.Groups[1].Value;
                        double num;
                        if(!string.IsNullOrEmpty(vaueId) && double.TryParse(vaueId, out num))
                        {
                            if(altIdNum == 0)
                            {
                                if (num > ret)
                                {
                                    ret = num;
                                }
                            }
                            else
                            {
                                
                                // The first frame with a number decides the result: alt id 2 and a
                                // first number of 7 give floor(3.5) = 3.
                                return (int)Math.Floor(num / altIdNum);
                            }
                        }
                    }
                    index++;
                }
            }
            catch (Exception)
            {
            }
            // ret starts at -1, so a parse failure, a missing element or no numbered keys all give
            // 0; frames numbered _0 to _5 give 6.
            return (int)ret + 1;
        }


        /// <summary>
        /// Same checks and setup as OutClick1, but for the anim subfolder and the model worker.
        /// </summary>
        private void OutClick2(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("客户端路径错误!", "提示");
                return;
            }
            string animPath = Path.Combine(textBox1.Text, "anim");
            if (!Directory.Exists(animPath))
            {
                MessageBox.Show(animPath + "不存在!", "提示");
                return;
            }
            Util.CheckDir(textBox2.Text);
            SetProcedureState(true);
            SaveVersions();
            outPath = textBox2.Text;
            filesList = System.IO.Directory.GetFiles(animPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".plist"));
            progressBar.Maximum = filesList.Count();
            BackgroundWorker asyncTask = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            asyncTask.DoWork += worker2Handler;
            asyncTask.RunWorkerCompleted += worker2Completed;
            asyncTask.ProgressChanged += ProgressChanged_Handler;
            asyncTask.RunWorkerAsync();
        }

        /// <summary>
        /// Builds ModelAtlasSplitConfigs.txt from anim plist file names alone; the files themselves
        /// are never opened.
        /// </summary>
        private void worker2Handler(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker helperBW = sender as BackgroundWorker;
            Dictionary<string, int> dic = new Dictionary<string, int>();
            int index = 0;
            foreach (var file in filesList)
            {
                // "sfx_3_attack_2" splits into four parts and "monster_10_a_run_5" into five.
                var names = Path.GetFileNameWithoutExtension(file).Split(new char[] {'_'});
                if (names.Length > 0)
                {
                    int modelType;
                    if(modelTypeDic.TryGetValue(names[0], out modelType))
                    {
                        if (names[0] == "sfx")
                        {
                            int num;
                            int profession;
                            // Effects need exactly four parts with integer second and last parts;
                            // "sfx_3_attack_2" gives key "4,3,0,attack," and number 2.
                            if (names.Length == 4 && int.TryParse(names.Last(), out num) && int.TryParse(names[1], out profession))
                            {
                                string key = $"{modelType},{profession},0,{names[2]},";
                                int currNum;
                                if (dic.TryGetValue(key, out currNum)){
                                    if (currNum > num)
                                    {
                                        num = currNum;
                                    }
                                }
                                dic[key] = num;
                            }
                        }
                        else
                        {
                            int num;
                            int profession;
                            // Other types need exactly five parts. The key takes the fourth part
                            // and drops the third, so "monster_10_a_run_5" gives key "2,10,0,run,"
                            // and number 5.
                            if (names.Length == 5 && int.TryParse(names.Last(), out num) && int.TryParse(names[1], out profession))
                            {
                                // profession is written back from the parsed int, so a part like
                                // "03" becomes "3" in the key.
                                string key = $"{modelType},{profession},0,{names[3]},";
                                int currNum;
                                // Files that differ only in the unused part share one key and keep
                                // the highest number.
                                if (dic.TryGetValue(key, out currNum))
                                {
                                    if (currNum > num)
                                    {
                                        num = currNum;
                                    }
                                }
                                dic[key] = num;
                            }
                        }
                    }
                }

                helperBW.ReportProgress(index++);
            }
            // No recognised file means only a message and no output file.
            if (dic.Count == 0)
            {
                MessageBox.Show("没有特效分割!", "提示");
                return;
            }
            string outPath = Path.Combine(this.outPath, "ModelAtlasSplitConfigs.txt");
            using (FileStream objectFileStream = new FileStream(outPath, FileMode.Create))
            {
                StreamWriter objectStreamWriter = new StreamWriter(objectFileStream);
                foreach (var item in dic)
                {
                    // Keys whose highest number is 0 are left out. Others are written as key plus
                    // number plus one, so "4,3,0,attack," with 2 becomes "4,3,0,attack,3".
                    if(item.Value > 0)
                    {
                        objectStreamWriter.WriteLine($"{item.Key}{item.Value + 1}");
                    }
                }
                objectStreamWriter.Flush();
                objectStreamWriter.Close();
                objectFileStream.Close();
            }
            Process.Start(outPath);
        }

        private void worker2Completed(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
        }

        /// <summary>
        /// Returns a new dictionary built by inserting the entries in ascending numeric order of
        /// their keys.
        /// </summary>
        private Dictionary<string, int> SortDic(Dictionary<string, int> sceneDic)
        {
            List<sceneInfo> infos = new List<sceneInfo>();
            foreach (KeyValuePair<string, int> kvp in sceneDic)
            {
                infos.Add(new sceneInfo(kvp.Key, kvp.Value));
            }
            infos.Sort(Compare);
            Dictionary<string, int> newDic = new Dictionary<string, int>();
            foreach (sceneInfo info in infos)
            {
                newDic[info.altId] = info.count;
            }
            return newDic;
        }
        /// <summary>
        /// Compares parsed numbers, so "9" sorts before "12", unlike in string order.
        /// </summary>
        private int Compare(sceneInfo x, sceneInfo y)
        {
            return x.altNum.CompareTo(y.altNum);
        }

        /// <summary>
        /// When the output box does not name an existing folder but the input does, fills the
        /// output with the input's data_config subfolder if that folder exists.
        /// </summary>
        void TbTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Directory.Exists(textBox2.Text) && Directory.Exists(textBox1.Text))
            {
                string dataConfigPath = Path.Combine(textBox1.Text, "data_config");
                if (Directory.Exists(dataConfigPath))
                {
                    textBox2.Text = dataConfigPath;
                }
            }
        }
    }

    /// <summary>
    /// Pairs a map id string with its count and the id's numeric value for sorting in SortDic.
    /// </summary>
    public class sceneInfo
    {
        public string altId;
        public int count;
        public int altNum;
        public sceneInfo(string _altId, int _count)
        {
            altId = _altId;
            count = _count;
            // A non-numeric id leaves altNum at 0, so it sorts among the lowest.
            int.TryParse(altId, out altNum);
        }
    }
}
