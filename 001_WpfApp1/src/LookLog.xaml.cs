/*
 * Browses timing logs under a chosen server folder and shows each timed entry with its duration
 * and a relative bar value. The path in textBox1 drives the flow: typing, the folder dialog, or
 * dropping a folder or a .gz/.zip archive (first extracted into data_cache) changes it, which
 * resolves logPath and refills the file list for the selected log type. Selecting a file parses it
 * into readlist with RushMes1 (script lines containing 耗时) or RushMes2 (MsgTime lines whose
 * message type is looked up in dataMesDic). SortSelChange then shows readlist in the chosen order.
 * selCType, isCalclOS and readlist are shared state, and readlist is rebuilt on every selection
 * before sorting.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WpfApp1
{
    /// <summary>
    /// LookLog.xaml 的交互逻辑
    /// </summary>
    public partial class LookLog : Window
    {
        //存输入库
        string inPath;
        //log文件存储路径
        string logPath;
        //文件夹名称
        string FolderName = "LookLog";
        //1脚本时间 2数据处理
        int selCType = 1;
        //是否计算一级耗时
        bool isCalclOS = false;
        /// <summary>
        /// Entries parsed from the selected log file, replaced on each selection and read by
        /// SortSelChange; it stays null until a file is first chosen.
        /// </summary>
        List<TimeMesInfo> readlist;
        /// <summary>
        /// Maps the numeric message type from data logs to a label; it is filled in MainLoaded and
        /// read only by RushMes2.
        /// </summary>
        Dictionary<int, string> dataMesDic;
        public LookLog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting textBox1.Text here raises TextChanged1, which resolves logPath and fills the
        /// file list before InitDataMes runs.
        /// </summary>
        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            //初始化
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalMirserver", "");
            // TextChanged1 only lists files and parses nothing, so dataMesDic is ready before any
            // RushMes2 call, which needs a selection.
            InitDataMes();
        }
        //帮助
        private void Helpclick(object sender, EventArgs e)
        {
            Util.OpenSelPath("http://video-help.example:9999/shipin/yhtp.mp4");
        }
        //打开按钮
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            // Only an OK result updates textBox1, and that assignment triggers TextChanged1 to
            // reload the list; cancelling leaves the path unchanged.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            // 选择文件夹出现新建文件夹按钮，这里也可以修改为false，隐藏新建按钮
            dialog.ShowNewFolderButton = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
               textBox1.Text = dialog.SelectedPath;
            }
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shows the window held in Util.mainScene again when this one closes, if it is set;
            // the close itself is never cancelled.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }
        //帮助图标点击
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The image is looked up under tools in the current working directory; if it is
            // missing, the click does nothing.
            string descPath = System.IO.Path.Combine(Environment.CurrentDirectory, "tools", "耗时日志.jpg");
            if (File.Exists(descPath))
            {
                Util.OpenSelPath(descPath);
            }
        }

        /// <summary>
        /// 数据消息解析
        /// </summary>
        void InitDataMes()
        {
            // A new dictionary is built on each call. The keys are the message type numbers that
            // RushMes2 parses from MsgTime lines.
            dataMesDic = new Dictionary<int, string>();
            dataMesDic[81] = "查询玩家背包";
            dataMesDic[1000] = "丢弃物品触发";
            dataMesDic[1001] = "拾取物品触发";
            dataMesDic[1003] = "穿戴装备触发";
            dataMesDic[1004] = "脱下装备触发";
            dataMesDic[1006] = "吃物品触发";
            dataMesDic[1011] = "点击NPC执行";
            dataMesDic[1026] = "交易触发";
            dataMesDic[3011] = "走路触发";
            dataMesDic[3013] = "跑步触发";
            dataMesDic[3014] = "物理攻击触发";
            dataMesDic[3017] = "魔法攻击触发";
            dataMesDic[3031] = "点击任务触发";
            dataMesDic[3199] = "点击执行按钮触发QF";
            dataMesDic[3509] = "英雄使用物品触发相关。";
            dataMesDic[5016] = "小精灵拾取";
            dataMesDic[5277] = "内挂设置";
            dataMesDic[5283] = "挂机触发";
            dataMesDic[6202] = "绑定事件触发。";
            dataMesDic[9001] = "自定义消息";
            dataMesDic[9002] = "lua自定义消息";
            dataMesDic[10000] = "删除视野";
            dataMesDic[10021] = "经验获得 ";
            // This replaces the value stored for the same key just above, so 10021 keeps the label
            // without the trailing space.
            dataMesDic[10021] = "经验获得";
            dataMesDic[10025] = "魔法伤害触发";
            dataMesDic[10028] = "技能伤害";
            dataMesDic[10045] = "技能伤害";
            dataMesDic[10049] = "加经验";
            dataMesDic[10100] = "攻击触发";
            dataMesDic[10101] = "攻击触发";
            dataMesDic[10035] = "升级触发";
            dataMesDic[10105] = "脚本释放技能命令";
            dataMesDic[10205] = "群体雷电术或彻地钉";
            dataMesDic[13802] = "英雄经验相关";
            dataMesDic[30019] = "DelayMsgGoto";
            dataMesDic[30011] = "给邮件触发";
            dataMesDic[30030] = "飘血效果";
            dataMesDic[30032] = "小精灵捡物";
            dataMesDic[31212] = "行会战发送名字";
            dataMesDic[40006] = "跨服血量刷新";
        }

        //获取Log文件路径
        string GetLogPath()
        {
            // Tries textBox1/Mir200\Log, then Mir200\log, then the folder itself. For example,
            // with D:\srv where only D:\srv\Mir200\log exists, the result is D:\srv\Mir200\log.
            string p1 = Path.Combine(textBox1.Text, @"Mir200\Log");
            if (Directory.Exists(p1))
            {
                return p1;
            }
            string p2 = Path.Combine(textBox1.Text, @"Mir200\log");
            if (Directory.Exists(p2))
            {
                return p2;
            }
            if (Directory.Exists(textBox1.Text)) return textBox1.Text;
            // An empty result fails Directory.Exists in callers, so the list is not refreshed and
            // the path is not saved.
            return "";
        }
        //文件夹地址改变刷新下边列表
        private void TextChanged1(object sender, TextChangedEventArgs e)
        {
            // logPath changes on every keystroke, even to "", but the list is refreshed only for
            // an existing folder, so an invalid path leaves the old list shown.
            logPath = GetLogPath();
            if (Directory.Exists(logPath))
            {
                // The path is stored only when it resolves to an existing folder, so a half-typed
                // path never replaces the saved one.
                Util.SaveFolderPath(FolderName, "input", textBox1.Text);
                RushListItem();
            }
        }
        private void MainDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped item is used. Data that is not a file drop gives null and is
            // ignored.
            System.Array dropped = e.Data.GetData(DataFormats.FileDrop) as System.Array;
            if (dropped == null) return;
            string fPath = dropped.GetValue(0).ToString();
            if (Directory.Exists(fPath))
            {
                // Dropping a folder only sets the path; TextChanged1 does the rest.
                textBox1.Text = fPath;
                return;
            }
            if (File.Exists(fPath))
            {
                // Archives are unpacked into data_cache under the current directory. Existing
                // files are overwritten, and files from earlier drops stay there.
                string outPath = System.IO.Path.Combine(Environment.CurrentDirectory, "data_cache");
                Util.CreateDir(outPath);
                string extensionstr = System.IO.Path.GetExtension(fPath);
                // The lower-cased compare also matches .GZ. Only the last extension is checked,
                // and the content is read as gzip wrapping a tar archive, so a .tar.gz file takes
                // this branch.
                if (extensionstr.ToLower() == ".gz")
                {
                    Stream inStream = null;
                    Stream gzStream = null;
                    ICSharpCode.SharpZipLib.Tar.TarArchive tarArchive = null;
                    try
                    {
                        inStream = File.OpenRead(fPath);
                        using (inStream)
                        {
                            gzStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(inStream);
                            using (gzStream)
                            {
                                tarArchive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateInputTarArchive(gzStream);
                                tarArchive.ExtractContents(outPath);
                                tarArchive.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("文件错误!", "错误");
                        // A gzip or tar error returns before textBox1 changes. In the zip branch,
                        // an error still falls through and points the path at data_cache.
                        return;
                    }
                    finally
                    {
                        // The archive and both streams are closed whether extraction finished or
                        // threw.
                        if (tarArchive != null) tarArchive.Close(); 
                        if (gzStream != null) gzStream.Close();
                        if (inStream != null) inStream.Close();
                    }
                }
                if (extensionstr.ToLower() == ".zip")
                {
                    try
                    {
                        // Entry names are decoded with the system default code page.
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(fPath, System.Text.Encoding.Default))
                        {
                            zip.ExtractAll(outPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("文件错误!", "错误");
                    }
                }
                // Clearing first forces a change event even when outPath equals the current text,
                // so the list reloads after each extraction.
                textBox1.Text = "";
                textBox1.Text = outPath;
            }
        }

        //刷新文件列表
        private void RushListItem()
        {
            // Clearing first means an unusable logPath leaves the list empty rather than stale.
            lvFileInfoList.ItemsSource = null;
            if (!Directory.Exists(logPath))
            {
                return;
            }
            //加载日志文件
            List<string> longList = Util.GetSortList(Directory.GetFiles(logPath, "*.*", System.IO.SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".txt")));
            List<LookLogInfo> list = new List<LookLogInfo>();
            foreach (string str in longList)
            {
                string fileName = System.IO.Path.GetFileNameWithoutExtension(str);
                // selCType 1 keeps names containing script_ and selCType 2 keeps data_. It is a
                // substring test anywhere in the file name.
                string extendStr = selCType == 1 ? "script_" : "data_";//条件
                if (fileName.Contains(extendStr))
                {
                    // Each underscore is doubled before display, for example script_1 becomes
                    // script__1; the real file path is kept separately in item.path.
                    fileName = fileName.Replace("_", "__");
                    LookLogInfo item = new LookLogInfo(fileName);
                    item.path = str;
                    list.Add(item);
                }
            }
            lvFileInfoList.ItemsSource = list;
        }

        //列表选择改变 读取日志详情
        private void LvItemChange(object sender, SelectionChangedEventArgs e)
        {
            // Returns when there is no selection (-1), which also happens after RushListItem
            // resets ItemsSource.
            if (lvFileInfoList.SelectedIndex < 0 || lvFileInfoList.SelectedIndex > lvFileInfoList.Items.Count - 1) return;
            LookLogInfo item = lvFileInfoList.Items[lvFileInfoList.SelectedIndex] as LookLogInfo;
            if (!File.Exists(item.path)) return;
            //读取文件
            isCalclOS = cbOneScend.IsChecked == true ? true : false;
            // readlist is replaced, not cleared, so lists already bound to lvShowMes are not
            // changed during parsing.
            readlist = new List<TimeMesInfo>();
            // selCType picks the parser, the same value that filtered the file list.
            if (selCType == 1)
            {
               RushMes1(item.path);
            }
            else
            {
               RushMes2(item.path);
            }
            // Passing nulls reuses the sort handler to show the new readlist in the currently
            // chosen order.
            SortSelChange(null, null);
        }
        /// <summary>
        /// 脚本
        /// </summary>
        /// <param name="path"></param>
        void RushMes1(string path)
        {
            // When isCalclOS is set, durations are summed per thread group, keyed by the bracketed
            // text up to its last colon.
            Dictionary<string,int> lvdata = new Dictionary<string,int>();
            int maxValue = 0;
            // The file is read with the system default code page and split only on CRLF, so
            // bare-LF files arrive as one line; blank lines are dropped.
            foreach (string str2 in File.ReadAllText(path, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (str2.Contains("耗时"))
                {
                    //查找时间
                    int spTime = -1;
                    // Takes the first 耗时: followed by digits. A line without a number, or with
                    // digits too large for int, keeps spTime -1 and is skipped.
                    Match matchstr = Regex.Match(str2, "耗时:(\\d+)");
                    if (!string.IsNullOrEmpty(matchstr.Groups[1].Value) && int.TryParse(matchstr.Groups[1].Value,out int outi))
                    {
                        spTime = outi;
                    }
                    if (spTime >= 0)
                    {
                        //线程
                        string STime = "";
                        // Takes the first bracketed text on the line, for example [a:b:c] gives
                        // a:b:c; a line with no brackets keeps STime empty and joins no group.
                        Match matchstrTime = Regex.Match(str2, "\\[([^\\]]+)\\]");
                        if (!string.IsNullOrEmpty(matchstrTime.Groups[1].Value))
                        {
                            STime = matchstrTime.Groups[1].Value;
                            if (isCalclOS) {
                                // The greedy (.+) keeps everything before the last colon, so a:b:c
                                // becomes a:b. Text without a colon gives the empty key.
                                string mainthread = Regex.Match(STime, "(.+):([^:]+)$").Groups[1].Value;
                                // Only whether the key exists matters here; tremp is not used in
                                // this branch.
                                if (lvdata.TryGetValue(mainthread, out int tremp))
                                {
                                    lvdata[mainthread] += spTime;
                                }
                                else
                                {
                                    lvdata[mainthread] = spTime;
                                }
                            }
                        }
                        //NpcID
                        string NpcIDStr = "";
                        // Captures the non-whitespace run after NPC:. Lines without it keep an
                        // empty NPC part.
                        Match matchstrNpcID = Regex.Match(str2, "NPC:(\\S+)");
                        if (!string.IsNullOrEmpty(matchstrNpcID.Groups[1].Value))
                        {
                            NpcIDStr = matchstrNpcID.Groups[1].Value;
                        }
                        //脚本地址
                        string FileStr = "";
                        // [ |\t]+ matches one or more spaces, pipes or tabs between 脚本执行 and the
                        // captured path.
                        Match matchstrFile = Regex.Match(str2, "脚本执行[ |\\t]+(\\S+)");
                        if (!string.IsNullOrEmpty(matchstrFile.Groups[1].Value))
                        {
                            FileStr = matchstrFile.Groups[1].Value;
                        }

                        // maxValue ends as the longest duration in the file and scales every bar.
                        if (maxValue < spTime)
                        {
                           maxValue = spTime;
                        }

                        TimeMesInfo readMesInfo = new TimeMesInfo();
                        readMesInfo.STime = STime;
                        // NPC and script path are joined by a tab, and either part may be empty.
                        readMesInfo.TextStr = NpcIDStr + "\t" + FileStr;
                        readMesInfo.SpTime = spTime;
                        readlist.Add(readMesInfo);
                    }
                }
            }
            foreach (var item in readlist)
            {
                // LValue is a percentage of the longest entry using integer division: with a
                // maximum of 250, an entry of 80 gives 80*100/250 = 32. A maximum of 0 sets every
                // entry to 0, which avoids dividing by zero.
                int LValue = maxValue > 0 ? item.SpTime * 100 / maxValue : 0;
                item.LValue = LValue;
            }
            // This is a second pass because group totals are complete only after all lines are
            // read.
            if (isCalclOS)
            {
                foreach (var item in readlist)
                {
                    string mainthread = Regex.Match(item.STime, "(.+):([^:]+)$").Groups[1].Value;
                    if (lvdata.TryGetValue(mainthread, out int tremp))
                    {
                        // oneTime is the group total. spTimeStr shows own/total only when they
                        // differ, for example 30 in a group summing to 120 shows 30/120.
                        item.oneTime = tremp;
                        if (item.SpTime != tremp)
                        {
                            item.spTimeStr = string.Format("{0}/{1}", item.SpTime, tremp);
                        }
                        item.RushColor();
                    }
                }
            }
        }
        /// <summary>
        /// 数据
        /// </summary>
        /// <param name="path"></param>
        void RushMes2(string path)
        {
            // Same flow as RushMes1, but durations come from MsgTime lines and labels come from
            // dataMesDic.
            Dictionary<string,int> lvdata = new Dictionary<string, int>();
            int maxValue = 0;
            foreach (string str2 in File.ReadAllText(path, System.Text.Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (str2.Contains("MsgTime"))
                {
                    //查找时间
                    Match matcjstr = Regex.Match(str2, @"MsgTime[ |\t]*(\d+)-(\d+)");
                    // The pattern is MsgTime, then optional spaces, pipes or tabs, then
                    // type-duration. For example, MsgTime 3011-15 gives type 3011 and duration 15.
                    string typestr = matcjstr.Groups[1].Value;
                    string timestr = matcjstr.Groups[2].Value;
                    if (!string.IsNullOrEmpty(typestr) && !string.IsNullOrEmpty(timestr))
                    {
                        // The TryParse results are ignored, so digits overflowing int become 0
                        // rather than skipping the line.
                        int.TryParse(typestr, out int type);
                        int.TryParse(timestr, out int spTime);
                        //线程
                        string STime = "";
                        Match matchstrTime = Regex.Match(str2, "\\[([^\\]]+)\\]");
                        if (!string.IsNullOrEmpty(matchstrTime.Groups[1].Value))
                        {
                            STime = matchstrTime.Groups[1].Value;
                            if (isCalclOS)
                            {
                                string mainthread = Regex.Match(STime, "(.+):([^:]+)$").Groups[1].Value;
                                if (lvdata.TryGetValue(mainthread, out int tremp))
                                {
                                    lvdata[mainthread] += spTime;
                                }
                                else
                                {
                                    lvdata[mainthread] = spTime;
                                }
                            }
                        }

                        //查找内容
                        string TextStr = string.Format("[{0}]\t", type);
                        // Unknown types keep only the bracketed number and a tab, for example
                        // [9999] followed by a tab.
                        if (dataMesDic.TryGetValue(type, out string str))
                        {
                            TextStr +=str;
                        }
                        if (maxValue < spTime)
                        {
                            maxValue = spTime;
                        }

                        TimeMesInfo readMesInfo = new TimeMesInfo();
                        readMesInfo.STime = STime;
                        readMesInfo.TextStr = TextStr;
                        readMesInfo.SpTime = spTime;
                        readlist.Add(readMesInfo);
                    }

                }
            }
            // Same percentage scaling as in RushMes1, with 0 for all entries when the maximum is
            // 0.
            foreach (var item in readlist)
            {
                int LValue = maxValue > 0 ? item.SpTime * 100 / maxValue : 0;
                item.LValue = LValue;
            }
            // Group totals are applied only after the whole file is summed, as in RushMes1.
            if (isCalclOS)
            {
                foreach (var item in readlist)
                {
                    string mainthread = Regex.Match(item.STime, "(.+):([^:]+)$").Groups[1].Value;
                    if (lvdata.TryGetValue(mainthread, out int tremp))
                    {
                        item.oneTime = tremp;
                        if (item.SpTime != tremp)
                        {
                            item.spTimeStr = string.Format("{0}/{1}", item.SpTime, tremp);
                        }
                        item.RushColor();
                    }
                }
            }
        }
        //切换按钮选中状态
        private void BtnCtypeClicked(object sender, RoutedEventArgs e)
        {
            // Any sender other than cType1 selects type 2.
            if (sender as Button == cType1)
            {
                ChangeBtnState(cType1, true);
                ChangeBtnState(cType2, false);
                selCType = 1;
            }
            else
            {
                ChangeBtnState(cType1, false);
                ChangeBtnState(cType2, true);
                selCType = 2;
            }
            // Only the file list is rebuilt. lvShowMes keeps the previous file's entries until
            // another file is selected.
            RushListItem();
        }
        //改变按钮状态
        void ChangeBtnState(Button button, bool state)
        {
            // The selected button sits 6 units higher (Top 45 instead of 51) and turns orange;
            // other margin sides are kept.
            if (state)
            {
                var margin = button.Margin;
                margin.Top = 45;
                button.Margin = margin;
                button.Foreground = new SolidColorBrush(Color.FromRgb(255, 128, 0));
            }
            else
            {
                var margin = button.Margin;
                margin.Top = 51;
                button.Margin = margin;
                button.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            }
        }

        private void SortSelChange(object sender, SelectionChangedEventArgs e)
        {
            // This handler can run before lvShowMes exists or before any file is parsed, so both
            // are checked.
            if (lvShowMes == null || readlist == null) return;
            int index = cbSortSel.SelectedIndex;
            switch (index)
            {
                // Index 0 binds readlist itself, 1 shows it reversed, 2 shows ascending by
                // duration and 3 descending. Index 1 to 3 bind new lists of cloned entries.
                case 0:
                    lvShowMes.ItemsSource = readlist;
                    break;
                case 1:
                    List<TimeMesInfo> readlist3 = new List<TimeMesInfo>();
                    for (int i = readlist.Count - 1; i >= 0; i--)
                    {
                        readlist3.Add(readlist[i].Clone());
                    }
                    lvShowMes.ItemsSource = readlist3;
                    break;
                case 2:
                    List<TimeMesInfo> readlist2 = new List<TimeMesInfo>();
                    foreach (var item in readlist)
                    {
                        readlist2.Add(item.Clone());
                    }
                    // List.Sort is not stable, so entries with equal durations may change their
                    // relative order.
                    readlist2.Sort(Compare);
                    lvShowMes.ItemsSource = readlist2;
                    break;
                case 3:
                    List<TimeMesInfo> readlist4 = new List<TimeMesInfo>();
                    foreach (var item in readlist)
                    {
                        readlist4.Add(item.Clone());
                    }
                    readlist4.Sort(Compare2);
                    lvShowMes.ItemsSource = readlist4;
                    break;
            }
        }

        /// <summary>
        /// Orders entries by SpTime, shortest first.
        /// </summary>
        int Compare(TimeMesInfo p1, TimeMesInfo p2)
        {
            return p1.SpTime.CompareTo(p2.SpTime);
        }
        /// <summary>
        /// Swapping the operands orders entries longest first.
        /// </summary>
        int Compare2(TimeMesInfo p1, TimeMesInfo p2)
        {
            return p2.SpTime.CompareTo(p1.SpTime);
        }

        //改变大小
        private void MainSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width past 657 is added to gridViewMes, which never goes below 265. For example,
            // ActualWidth 800 gives 265 + 143 = 408.
            double show1 = 657;
            double value = (lvShowMes.ActualWidth - show1);
            if (value > 0)
            {
                gridViewMes.Width = 265 + value;
            }
            else
            {
                gridViewMes.Width = 265;
            }
        }

        //复制文件地址等
        private void CopyString(object sender, RoutedEventArgs e)
        {
            // Copies whatever the clicked menu item's Tag holds as text.
            string copystr = (sender as MenuItem).Tag.ToString();
            Clipboard.SetText(copystr);
        }
        //一级耗时计算
        private void CbOneScendClick(object sender, RoutedEventArgs e)
        {
            // Re-parses the selected file so isCalclOS takes the new checkbox state; with no
            // selection, LvItemChange returns at once.
            LvItemChange(null, null);
        }
    }
}
