/*
 * Renames, deletes and duplicates .plist/.png sprite pairs under a chosen folder, following rules
 * read from a text file in the tools folder. It then writes a summary config. A click checks the
 * folder and loads the rules into three collections: renames, deletes and copies. It then lists
 * the .plist files and hands them to a BackgroundWorker. The worker processes one file at a time
 * in a fixed order: delete, then rename, then copy. After that it rescans the folder and writes
 * ModelAtlasSplitConfigs.txt. File names are split on '_', and the fourth field (index 3) is the
 * id the rules match against. Progress reports carry a file count that the UI thread turns into a
 * percent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Forms;
using System.Xml.Linq;
using MessageBox = System.Windows.MessageBox;

namespace WpfApp1
{
    // ChangeResAct.xaml 的交互逻辑
    public partial class ChangeResAct : System.Windows.Window
    {
        private const string FolderName = "ChangeResAct";
        private string inPath;
        /// <summary>
        /// Deferred query over the array returned by GetFiles at click time. Files created or
        /// renamed later by the worker are not added to it.
        /// </summary>
        private IEnumerable<string> filesList;
        /// <summary>
        /// Rename rules from "a=b" lines. Maps an old fourth-field id to its new id, both trimmed.
        /// A later duplicate key overwrites an earlier one.
        /// </summary>
        private Dictionary<string, string> changeDic;
        /// <summary>
        /// Ids from lines of the form "-id". A file whose fourth field matches one of these is
        /// deleted. Only the keys matter.
        /// </summary>
        private Dictionary<string, bool> delDic;
        /// <summary>
        /// Copy rules from "a+b" lines, kept in file order. The two ids are stored untrimmed,
        /// unlike rename and delete ids.
        /// </summary>
        private List<CopyMes> copyList;
        /// <summary>
        /// Maps the first name field to the numeric type code that leads each line of the summary
        /// config. Names with any other prefix are left out of that file.
        /// </summary>
        private Dictionary<string, int> modelTypeDic;
        public ChangeResAct()
        {
            InitializeComponent();
            LabelProgress.Visibility = Visibility.Hidden;
            Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            InitNameType();
        }

        /// <summary>
        /// Filled once in the constructor. Add will throw if a prefix is listed twice.
        /// </summary>
        private void InitNameType()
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

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            var picDialog = new FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };

            if (picDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = picDialog.SelectedPath;
            }
        }
        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }
        /// <summary>
        /// The progress bar's visibility is not changed here. A false state resets its value to 0
        /// so the next run starts empty.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
                LabelProgress.Visibility = Visibility.Visible;
                LabelProgress.Content = "0%";
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
                LabelProgress.Visibility = Visibility.Hidden;
                progressBar1.Value = 0;
            }
        }
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！");
                return;
            }
            // Both checks show the same message, so a non-empty path that is not an existing
            // folder is treated like no selection.
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("请选择文件！");
                return;
            }
            SetProcedureState(true);
            SaveVersions();
            // InitConfig only shows a message on a missing or empty rules file. The run still goes
            // ahead with whatever rules it loaded, possibly none.
            InitConfig();
            inPath = textBox1.Text;
            // Unlike the .txt filter in ChangePosFile, this match is case-sensitive, so ".PLIST"
            // files are skipped.
            filesList = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                .Where(s => s.EndsWith(".plist"));
            // The maximum is the file count, because the worker reports a count rather than a
            // percent. With zero files nothing is reported, so the division in the progress
            // handler is never reached.
            progressBar1.Maximum = filesList.Count();
            BackgroundWorker myWorker = new BackgroundWorker();
            myWorker.WorkerReportsProgress = true;
            myWorker.WorkerSupportsCancellation = true;
            myWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            myWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            myWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
            if (!myWorker.IsBusy)
            {
                myWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Rules file syntax, tested in this order per line: any line containing "//" is skipped;
        /// "a+b" adds a copy rule; "a=b" adds a rename; "-a" adds a delete. Example: "a=b-c"
        /// becomes a rename of "a" to "b-c", because '=' is checked before '-'. "5-12" is ignored,
        /// since the text before the '-' must be empty.
        /// </summary>
        private void InitConfig()
        {
            changeDic = new Dictionary<string, string>();
            copyList = new List<CopyMes>();
            delDic = new Dictionary<string, bool>();
            string filePath = Path.Combine(Environment.CurrentDirectory, "tools", @"传奇3特有动作.txt");
            if (!File.Exists(filePath))
            {
                MessageBox.Show(filePath + "配置错误!", "错误");
                return;
            }
            // CRLF or LF both split lines, and empty lines are dropped. Encoding.Default reads the
            // file in the system ANSI code page.
            string[] allLines = File.ReadAllText(filePath, Encoding.Default).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in allLines)
            {
                if (s.Contains("//"))
                {
                    continue;
                }

                if (s.Contains("+"))
                {
                    string[] strs = s.Split('+');
                    if (strs.Length > 1)
                    {
                        copyList.Add(new CopyMes(strs[0], strs[1]));
                    }
                }
                else if (s.Contains("="))
                {
                    string[] strs = s.Split('=');
                    if (strs.Length > 1)
                    {
                        changeDic[strs[0].Trim()] = strs[1].Trim();
                    }
                }
                else if (s.Contains("-"))
                {
                    string[] strs = s.Split('-');
                    if (strs.Length > 1)
                    {
                        // "-12" splits into "" and "12", so 12 is registered for deletion. Text
                        // before the dash means the line is not a delete rule.
                        if (string.IsNullOrEmpty(strs[0]))
                        {
                            delDic[strs[1].Trim()] = true;
                        }
                    }
                }
            }
            if(changeDic.Count == 0 && copyList.Count == 0 && delDic.Count == 0)
            {
                MessageBox.Show(filePath + "配置错误!", "错误");
            }
        }
        /// <summary>
        /// ProgressPercentage holds the number of files done. For 3 of 8 files the bar shows 3 and
        /// the label shows 3*100/8 = 37%, with integer division truncating.
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar1.Value = args.ProgressPercentage;
            int pro1 = args.ProgressPercentage * 100 / (int)progressBar1.Maximum;
            LabelProgress.Content = pro1.ToString() + "%";
        }

        /// <summary>
        /// Runs on the worker thread. A maximum parallelism of 1 makes Parallel.ForEach handle
        /// files one after another, so the shared ++file_num counter needs no locking. The step
        /// order matters: once a file is renamed its old path no longer exists, so CopyNewFile
        /// finds no source and makes no copies from it.
        /// </summary>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            int file_num = 0;
            Parallel.ForEach(filesList, new ParallelOptions { MaxDegreeOfParallelism = 1, CancellationToken = token },
                (path, state) =>
                {
                    DelSelFile(path);
                    MoveNewFile(path);
                    CopyNewFile(path);
                    worker.ReportProgress(++file_num);
                });
            // Runs after every file is done and rescans the disk, so the summary reflects renamed
            // and copied files rather than filesList.
            CreateModelAtlas();
        }

        /// <summary>
        /// Renames a pair when its fourth field has a rename rule, then updates the frame names
        /// inside the plist. Example: "monster_12_0_5_3" with rule 5=9 becomes "monster_12_0_9_3"
        /// for both the .plist and the .png. Names with a space or '-' are skipped. Empty split
        /// parts are dropped, so "a__b" collapses to "a_b" in any rebuilt name.
        /// </summary>
        private void MoveNewFile(string plistPath)
        {
            string name = Path.GetFileNameWithoutExtension(plistPath);
            if (name.Contains(" ") || name.Contains("-"))
            {
                return;
            }
            string path = Path.GetDirectoryName(plistPath);
            string[] nameArray = name.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (nameArray.Length < 1)
            {
                return;
            }
            string newName = "";
            int idx = 0;
            string newId = "";
            foreach (string id in nameArray)
            {
                string newId2 = id;
                if (idx == 3 && changeDic.TryGetValue(id, out string outId))
                {
                    newId = outId;
                    newId2 = newId;
                }
                if (idx != 0)
                {
                    newId2 = "_" + newId2;
                }
                newName += newId2;
                idx++;
            }
            // No rename rule matched index 3, including names with fewer than four fields, so the
            // file is left alone.
            if (string.IsNullOrEmpty(newId))
            {
                return;
            }
            string newPlistPath = Path.Combine(path, newName + ".plist");
            // A move happens only if the target name is free. If the target already exists, the
            // old file stays and the existing target is the one loaded and rewritten below.
            if (File.Exists(plistPath) && !File.Exists(newPlistPath))
            {
                File.Move(plistPath, newPlistPath);
            }
            string oldPngPath = Path.Combine(path, name + ".png");
            string newPngPath = Path.Combine(path, newName + ".png");
            if (File.Exists(oldPngPath) && !File.Exists(newPngPath))
            {
                File.Move(oldPngPath, newPngPath);
            }
            try
            {
                // Walks plist > dict > first nested dict, whose children alternate key and value.
                // Even positions are keys, and each key's fourth '_' field is set to the new id.
                // Example: "monster_12_0_5_001.png" becomes "monster_12_0_9_001.png".
                XElement rootElement = XDocument.Load(newPlistPath).Root;
                XElement xDict = rootElement.Element("dict");
                IEnumerable<XElement> xElements = xDict.Element("dict").Elements();
                int i = 0;
                foreach (XElement xElement in xElements)
                {
                    if(i % 2 == 0)
                    {
                        string[] nameArray2 = xElement.Value.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                        if (nameArray2.Length < 1)
                        {
                            continue;
                        }
                        string newName2 = "";
                        int idx2 = 0;
                        foreach (string id in nameArray2)
                        {
                            string newId2 = idx2 == 3 ? newId : id;
                            if (idx2 != 0)
                            {
                                newId2 = "_" + newId2;
                            }
                            newName2 += newId2;
                            idx2++;
                        }
                        xElement.Value = newName2;
                    }
                    i += 1;
                }
                rootElement.Save(newPlistPath);
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed, so the worker goes on to the next step and
                // file.
                MessageBox.Show("check_plist_offset_err：" + ex.Message);
            }
        }
        /// <summary>
        /// Makes extra copies of a pair for each copy rule whose first id equals the file's fourth
        /// field. Example: "npc_3_0_7_2" with rule "7+11" also yields "npc_3_0_11_2". oldId stays
        /// "" for names with fewer than four fields.
        /// </summary>
        private void CopyNewFile(string plistPath)
        {
            string fileName = Path.GetFileNameWithoutExtension(plistPath);
            if (fileName.Contains(" ") || fileName.Contains("-"))
            {
                return;
            }
            string dirPath = Path.GetDirectoryName(plistPath);
            string[] nameArray = fileName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (nameArray.Length < 1)
            {
                return;
            }
            string oldId = "";
            int idx = 0;
            foreach (string id in nameArray)
            {
                if (idx == 3)
                {
                    oldId = id;
                }
                idx++;
            }
            // Builds the copy's name by replacing index 3 with id2. It copies the plist and png,
            // then sets the fourth field of every frame key in the copy to id2. The original files
            // are not modified.
            void CopyRes(string id1, string id2)
            {
                string newName = "";
                int pos = 0;
                foreach (string id in nameArray)
                {
                    string newId = id;
                    if (pos == 3 && oldId == id1)
                    {
                        newId = id2;
                    }
                    if (pos != 0)
                    {
                        newId = "_" + newId;
                    }
                    newName += newId;
                    pos++;
                }
                string newPlistPath = Path.Combine(dirPath, newName + ".plist");
                // An existing copy is never overwritten, so running again adds nothing. A source
                // that is missing, deleted or renamed earlier in this pass is also skipped.
                if (File.Exists(newPlistPath) || !File.Exists(plistPath))
                {
                    return;
                }
                File.Copy(plistPath, newPlistPath);
                string oldPngPath = Path.Combine(dirPath, fileName + ".png");
                string newPngPath = Path.Combine(dirPath, newName + ".png");
                if (File.Exists(oldPngPath))
                {
                    // The png is overwritten here, unlike the plist, whose target was already
                    // checked to be free.
                    File.Copy(oldPngPath, newPngPath, true);
                }
                try
                {
                    XElement rootElement = XDocument.Load(newPlistPath).Root;
                    XElement xDict = rootElement.Element("dict");
                    IEnumerable<XElement> xElements = xDict.Element("dict").Elements();
                    int i = 0;
                    foreach (XElement xElement in xElements)
                    {
                        if (i % 2 == 0)
                        {
                            string[] nameArray2 = xElement.Value.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                            if (nameArray2.Length < 1)
                            {
                                continue;
                            }
                            string newName2 = "";
                            int idx2 = 0;
                            foreach (string id in nameArray2)
                            {
                                string newId = idx2 == 3 ? id2 : id;
                                if (idx2 != 0)
                                {
                                    newId = "_" + newId;
                                }
                                newName2 += newId;
                                idx2++;
                            }
                            xElement.Value = newName2;
                        }
                        i += 1;
                    }
                    rootElement.Save(newPlistPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("check_plist_offset_err：" + ex.Message);
                }
            }
            // Several rules sharing the same first id each produce their own copy.
            foreach (CopyMes copyMes in copyList)
            {
                if(copyMes.id1 == oldId)
                {
                    CopyRes(copyMes.id1, copyMes.id2);
                }
            }
        }
        /// <summary>
        /// Scans every .plist name under the folder and, per group, records the largest numeric
        /// last field. Groups are keyed by "type,second field,0,id,". An sfx name needs exactly 4
        /// fields with the id at index 2. Other known prefixes need exactly 5 fields with the id at
        /// index 3. Names that fail a check are skipped.
        /// </summary>
        private void CreateModelAtlas()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            foreach (string plistPath in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                .Where(s => s.EndsWith(".plist")))
            {
                // Split without removing empties, so doubled underscores change the field count
                // and the name fails the length checks.
                string[] nameArray = Path.GetFileNameWithoutExtension(plistPath).Split('_');
                if(nameArray.Length == 0)
                {
                    continue;
                }
                if(!modelTypeDic.TryGetValue(nameArray[0], out int key))
                {
                    continue;
                }
                if (nameArray[0] == "sfx")
                {
                    if(nameArray.Length != 4)
                    {
                        continue;
                    }
                    if (!int.TryParse(nameArray.Last(), out int num))
                    {
                        continue;
                    }
                    if(!int.TryParse(nameArray[1], out int typeId))
                    {
                        continue;
                    }
                    string ch = string.Format("{0},{1},0,{2},", key, typeId, nameArray[2]);
                    // Keeps the maximum. "monster_12_0_5_3" and "monster_12_0_5_7" both map to
                    // "2,12,0,5," and leave 7.
                    if(dic.TryGetValue(ch, out int outNum))
                    {
                        if(outNum > num)
                        {
                            num = outNum;
                        }
                    }
                    dic[ch] = num;
                }
                else
                {
                    if (nameArray.Length != 5)
                    {
                        continue;
                    }
                    if (!int.TryParse(nameArray.Last(), out int num))
                    {
                        continue;
                    }
                    if(!int.TryParse(nameArray[1], out int typeId))
                    {
                        continue;
                    }
                    string ch = string.Format("{0},{1},0,{2},", key, typeId, nameArray[3]);
                    if (dic.TryGetValue(ch, out int outNum))
                    {
                        if (outNum > num)
                        {
                            num = outNum;
                        }
                    }
                    dic[ch] = num;
                }
            }
            // With no matching names, no config is written or opened.
            if(dic.Count == 0)
            {
                return;
            }
            string txtPath = Path.Combine(inPath, "ModelAtlasSplitConfigs.txt");
            // FileMode.Create replaces any previous config. The StreamWriter uses its default
            // encoding, not the ANSI encoding used when reading the rules.
            using (FileStream fs = new FileStream(txtPath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs);
                foreach(var item in dic)
                {
                    if (item.Value > 0)
                    {
                        // Groups whose maximum is 0 are left out. Others are written with the
                        // maximum plus one, so a maximum of 7 writes "2,12,0,5,8".
                        sw.WriteLine(string.Format("{0}{1}", item.Key, item.Value + 1));
                    }
                }
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            // Opens the written config with the program associated with .txt files.
            Process.Start(txtPath);
        }
        /// <summary>
        /// Deletes the plist and its png when the fourth field is a delete id. For example,
        /// "player_1_0_4_2" is deleted under the rule "-4". Runs first, so a deleted id is never
        /// renamed or copied.
        /// </summary>
        private void DelSelFile(string plistPath)
        {
            string name = Path.GetFileNameWithoutExtension(plistPath);
            if (name.Contains(" ") || name.Contains("-"))
            {
                return;
            }
            string[] nameArray = name.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (nameArray.Length < 1)
            {
                return;
            }
            if (nameArray.Length >= 4 && delDic.TryGetValue(nameArray[3], out bool res))
            {
                string pngPath = plistPath.Replace(".plist", ".png");
                File.Delete(plistPath);
                File.Delete(pngPath);
            }
        }
        /// <summary>
        /// Runs on the UI thread. Error is set when DoWork threw, and then the failure is shown
        /// instead of the success message.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.Message, "错误");
                return;
            }
            MessageBox.Show("修改完成!", "成功");
        }
        /// <summary>
        /// Opens the rules file so it can be edited between runs.
        /// </summary>
        private void BtnCommandClicked2(object sender, RoutedEventArgs e)
        {
            string filePath = Path.Combine(Environment.CurrentDirectory, "tools", @"传奇3特有动作.txt");
            if (File.Exists(filePath))
            {
                Process.Start(filePath);
            }
        }
        private void OpenActIdClick(object sender, RoutedEventArgs e)
        {
            string actIdPath = Path.Combine(Environment.CurrentDirectory, "tools", @"actId.jpg");
            if (File.Exists(actIdPath))
            {
                Util.OpenSelPath(actIdPath);
            }
        }
    }

    /// <summary>
    /// One "a+b" copy rule: files whose fourth name field equals id1 are duplicated with id2 in
    /// that field.
    /// </summary>
    class CopyMes
    {

        public string id1 = "";
        public string id2 = "";
        public CopyMes(string _id1, string _id2)
        {
            id1 = _id1;
            id2 = _id2;
        }
    }
}
