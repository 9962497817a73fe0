/*
 * Renames the sprite sheets in one folder. For each .plist file directly inside it, the first
 * underscore-separated part of its name is taken as the old name and replaced with "ghost" in the
 * frame keys inside the plist and in the names of the plist and its png. The start button checks
 * that the text box is not empty, saves the folder through Util and collects the plist list. A
 * BackgroundWorker's DoWork_Handler then processes the files on up to 10 threads. Each finished
 * file raises a shared count that ProgressChanged_Handler shows as a percentage, and
 * RunWorkerCompleted_Handler restores the button and shows the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace WpfApp1
{
    /// <summary>
    /// ChangePlayerName.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePlayerName : Window
    {
        /// <summary>
        /// Replaced by a fresh worker on each start click, so the handlers subscribed there belong
        /// only to that run; RunWorkerCompleted_Handler reaches the current worker through this
        /// field.
        /// </summary>
        BackgroundWorker bgWorker = new BackgroundWorker();

        private const string FolderName = "ChangePlayerName";
        private string usePath;
        private IEnumerable<string> plistList;
        private string errorStr;
        private string inPath;
        private string outPath;

        public string ReceiveMes;
        // 创建一个CancellationTokenSource对象
        private static readonly System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource();

        List<string> checkList = new List<string>()
        {
            "cfg_att_score",
            "cfg_game_data",
            "cfg_pick_set",
            "cfg_magicinfo",
            "cfg_model_info"
        };
        private bool? isCbOutC = null;
        private bool? isCbOutS = null;
        private Dictionary<string,List<string>> checkDic = null;
        private Dictionary<string, string> md5Dic = null;

        /// <summary>
        /// Appends Util.GetWebsiteStr() to the title and pre-fills textBox1 with the folder stored
        /// under this tool's FolderName and the "input" key, the same pair SaveVersions writes.
        /// </summary>
        public ChangePlayerName()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            
        }
        //Input
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            // Only an OK result changes textBox1; cancelling the dialog keeps the previous folder.
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = @"请选择文件夹", ShowNewFolderButton = true
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = folderBrowserDialog.SelectedPath;
            }

        }

        /// <summary>
        /// Called with true before a run and with false from the completion handler; hiding
        /// btn_start while the worker runs keeps a second run from starting over the same files,
        /// and both calls reset the bar and label to zero.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            // 初始化进度条、标签、按钮显示等
            progressBar1.Value = 0;
            LabelProgress.Content = "0%";

            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
            }
        }

        //关闭窗口
        private void Windows_close(object sender, CancelEventArgs e)
        {
            // Util.mainScene may be null, in which case closing this window shows no other window.
            if (Util.mainScene!=null)
            {
                Util.mainScene.Show();
            }
        }

        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }

        /// <summary>
        /// Order matters: the folder is saved, and plistList and progressBar1.Maximum are set,
        /// before the worker starts, because DoWork_Handler and ProgressChanged_Handler read them.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！");
                return;
            }

            SetProcedureState(true);
            SaveVersions();
            usePath = textBox1.Text; 
            // Only files directly in the folder are taken, matched by a case-insensitive .plist
            // ending; the Where is lazy, so Count() here and the ForEach in DoWork_Handler each
            // walk the array GetFiles returned.
            plistList = Directory.GetFiles(usePath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".plist"));
            progressBar1.Maximum = plistList.Count();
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

        /// <summary>
        /// ProgressPercentage carries the number of finished files, not a percentage; the label
        /// divides it by Maximum in integer arithmetic, e.g. 3 of 8 files gives 300 / 8 = 37, shown
        /// as 37%.
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            this.progressBar1.Value = args.ProgressPercentage;
            int v = ((args.ProgressPercentage) * 100) / (int)progressBar1.Maximum;
            this.LabelProgress.Content = v.ToString() + "%";

        }

        /// <summary>
        /// args.Error holds an exception that escaped DoWork_Handler; GetBaseException unwraps the
        /// AggregateException that Parallel.ForEach throws, so the message of the failing file
        /// operation is shown.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            bgWorker.CancelAsync();
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "消息");
                return;
            }
                MessageBox.Show("运行成功", "消息");
        }

      


        /// <summary>
        /// Runs on the worker thread; up to 10 plist files are handled at once, and each reports
        /// the running count back to the UI thread through ReportProgress.
        /// </summary>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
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
            var task1 = Parallel.ForEach(plistList, options, (file, state) =>
            {
                // Example: hero_01.plist splits into hero and 01, so hero is the old name;
                // RemoveEmptyEntries makes a leading underscore skip to the first non-empty part.
                string[] str = Path.GetFileNameWithoutExtension(file).Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
              ChangePlisName(file,str[0]);
                // Every occurrence of the old name in the file name becomes ghost, so
                // hero_01.plist is renamed ghost_01.plist in the same folder.
                string fileNew = Path.GetFileName(file).Replace(str[0],"ghost");
                string nextfile = Path.Combine(Path.GetDirectoryName(file), fileNew);
                // If a file with the new name already exists, this file is left where it is and no
                // progress is reported for it; its content has already been rewritten by
                // ChangePlisName at this point.
                if (File.Exists(nextfile))
                {
                    return;
                }
                File.Move(file, nextfile);
                
                // The image is found by replacing plist with png in the old name, e.g.
                // hero_01.png, and is moved to ghost_01.png alongside the renamed plist; File.Move
                // throws if that png is missing.
                string fileImg = Path.Combine(Path.GetDirectoryName(file), Path.GetFileName(file).Replace("plist","png"));

                string nextfileImg = Path.Combine(Path.GetDirectoryName(nextfile), Path.GetFileName(nextfile).Replace("plist", "png"));
                File.Move(fileImg, nextfileImg);
                file_num++;
                worker.ReportProgress(file_num);
            });
        }
        /// <summary>
        /// 替换plist中的帧名
        /// </summary>
        /// <param name="plistPath"></param>
        private void ChangePlisName(string plistPath,string oldName)
        {
            try
            {
                // Reads the root's first dict, then that dict's first nested dict, whose children
                // alternate key and value; only the even positions, the keys, get the old name
                // replaced, e.g. key hero_01.png becomes ghost_01.png, while the value dicts are
                // untouched.
                XDocument xDoc = XDocument.Load(plistPath);
                XElement xEle = xDoc.Root;
                XElement plist1 = xEle.Element("dict");
                var plist2 = plist1.Elements().Last();
                var trueEles = plist2.Elements();
                var key = plist1.Element("key");
                var values = plist1.Element("dict").Elements();
                int i = 0;
                foreach (var item in values)
                {
                    //文件名
                    if (i % 2 == 0)
                    {
                        string name = item.Value.Replace(oldName, "ghost");
                        item.Value = name;
                    }

                    i++;

                }
                // The root element is written back over the same file it was loaded from.
                xEle.Save(plistPath);
            }
            catch (Exception s)
            {
                // Errors are shown and swallowed, so the worker goes on to rename the files even
                // when the plist could not be rewritten.
                MessageBox.Show("check_plist_offset_err：" + s.Message);
            }
        }

    }
}
