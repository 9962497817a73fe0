/*
 * Lists every .txt file under a chosen folder and rewrites the ticked ones in place, either by
 * text replacement or by changing numbers on lines of the form "a/b name". The folder box drives
 * the list: each change that names an existing directory saves the path and rebuilds the
 * ExplodeShowInfo collection, and every edit button reads the IsSel flags of that collection. Each
 * edit reads a whole file with Encoding.Default, truncates it and writes the new text back. It
 * then reloads the selected file into the editor through item_change and shows a short message
 * that fades in, waits on a one-second timer and fades out. The editor text can also be saved to
 * the selected file with the save button or Ctrl+S.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using WinForms = System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace WpfApp1
{
    /// <summary>
    /// ExplodeRate.xaml 的交互逻辑
    /// </summary>
    public partial class ExplodeRate : Window
    {
        // 文件夹名称，用于记录配置
        private const string FolderName = "ExplodeRate";
        // 弹框计时
        private WinForms.Timer _timerGetTime;
        // 临时
        private int oldsIndex;

        public ExplodeRate()
        {
            InitializeComponent();
            Title += Util.GetWebsiteStr();
            // An empty list until a stored or chosen folder exists, so the buttons have a list to
            // walk.
            name_list.ItemsSource = new ObservableCollection<ExplodeShowInfo>();
            // Restores the path last stored under FolderName and "input", the same pair that
            // TextBoxChange saves to; the remaining arguments go to Util.GetFolderPath as they
            // stand.
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalMirserver", "");
            // ShowMessageLable starts this one-second timer and HandleTime stops it, so a message
            // begins to fade out one second after it starts to fade in.
            _timerGetTime = new WinForms.Timer();
            _timerGetTime.Tick += new EventHandler(HandleTime);
            _timerGetTime.Interval = 1000;
        }

        /// <summary>
        /// 帮助点击
        /// </summary>
        private void Helpclick(object sender, EventArgs e)
        {
            var link = "http://video-help.example:9999/shipin/blgjjs.mp4";
            // Hands a fixed web address to Process.Start, which opens it with the shell's default
            // handler.
            System.Diagnostics.Process.Start(link);
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog dialog = new WinForms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };

            var b = dialog.ShowDialog();
            // Only an OK result changes the box, so Cancel leaves the current folder and list as
            // they are.
            if (b == WinForms.DialogResult.OK)
            {
                textBox1.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// 窗体关闭了
        /// </summary>
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this window shows the window held in Util.mainScene, if there is one; the
            // close itself is never cancelled.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        // 提示消失动画结束后调用
        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            mesShow.Visibility = Visibility.Hidden;
        }

        // 计时结束
        public void HandleTime(object myObject, EventArgs myEventArgs)
        {
            // Stopping first makes each timer run one-shot. The fade goes from 1 to 0 over 0.3 s,
            // and AnimationHeightCompleted then hides the panel.
            _timerGetTime.Stop();

            DoubleAnimation animation = new DoubleAnimation(1.0, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            animation.Completed += AnimationHeightCompleted;
            mesShow.BeginAnimation(OpacityProperty, animation);
        }

        // 显示弹框，自动消失
        private void ShowMessageLable(string str)
        {
            MessageLable.Content = str;
            // The panel is reset to transparent and visible so that a new message fades in again
            // even if an earlier fade-out was still running, because BeginAnimation replaces the
            // running opacity animation.
            mesShow.Opacity = 0;
            mesShow.Visibility = Visibility.Visible;
            DoubleAnimation animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            mesShow.BeginAnimation(OpacityProperty, animation);
            // Stop followed by Start restarts the countdown, so a second message that arrives
            // within the second gets its own full second.
            _timerGetTime.Stop();
            _timerGetTime.Start();
        }

        /// <summary>
        /// 换文件夹
        /// </summary>
        private void TextBoxChange(object sender, TextChangedEventArgs e)
        {
            // This runs on every keystroke in the folder box. Until the text names an existing
            // directory nothing happens, so the list and the saved path keep their last valid
            // values.
            if (!Directory.Exists(textBox1.Text)) {
                return;
            }

            // The path is saved before scanning so the next opening of the window starts in this
            // folder.
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);

            // The search covers all subfolders. The extension test is done on lower-cased text, so
            // "A.TXT" matches but "a.txt.bak" does not.
            var arr = Directory.GetFiles(textBox1.Text, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".txt"));
            var list = new ObservableCollection<ExplodeShowInfo>();
            foreach (var item in arr) {
                // Every rebuilt entry starts unticked, so any rescan (SearchClicked also causes
                // one) drops all ticks.
                list.Add(new ExplodeShowInfo(item, false));
            }

            name_list.ItemsSource = list;
        }

        private void BtnSelAllClicked(object sender, RoutedEventArgs e)
        {
            // Expects ItemsSource to still be the ObservableCollection set by the constructor,
            // TextBoxChange or SearchClicked.
            var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
            foreach (var item in list) {
                item.IsSel = true;
            }

            name_list.ItemsSource = list;
        }

        private void BtnSelNoClicked(object sender, RoutedEventArgs e)
        {
            var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
            foreach (var item in list) {
                item.IsSel = false;
            }

            name_list.ItemsSource = list;
        }

        private void BtnReplaceClicked(object sender, RoutedEventArgs e)
        {
            // The text of a RichTextBox range ends with its paragraph's "\r\n", so the trim is
            // used only for the emptiness test.
            var tr1 = new TextRange(RTserch1.Document.ContentStart, RTserch1.Document.ContentEnd);
            var tr2 = new TextRange(RTserch2.Document.ContentStart, RTserch2.Document.ContentEnd);
            if (string.IsNullOrEmpty(tr1.Text.TrimEnd('\r', '\n')) || string.IsNullOrEmpty(tr2.Text.TrimEnd('\r', '\n')))
            {
                MessageBox.Show("请填写查找和替换内容", "提示");
                return;
            }

            // s1 and s2 keep that trailing line break. For example, find "abc" becomes "abc\r\n",
            // so "abc def" on one line is not matched, while "abc" at the end of a line is
            // replaced together with its break.
            var s1 = tr1.Text;
            var s2 = tr2.Text;
            var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
            foreach (var item in list)
            {
                if (item.IsSel == false)
                    continue;

                // The whole file is read first because FileMode.Create truncates it. WriteLine
                // then adds one more line break at the end.
                var strStart = File.ReadAllText(item.path, Encoding.Default);
                var strEnd = strStart.Replace(s1, s2);

                FileStream fs = new FileStream(item.path, FileMode.Create);
                StreamWriter strs = new StreamWriter(fs, Encoding.Default);
                strs.WriteLine(strEnd);
                strs.Flush();
                strs.Close();
                fs.Close();
            }

            // After clearing both boxes, the selected file is reloaded so the editor shows the
            // rewritten text.
            RTserch1.Document.Blocks.Clear();
            RTserch2.Document.Blocks.Clear();
            item_change(null, null);
            ShowMessageLable("替换完成");
        }

        private void BtnReplaceClicked2(object sender, RoutedEventArgs e)
        {
            var tr1 = new TextRange(RTserch1.Document.ContentStart, RTserch1.Document.ContentEnd);
            var tr2 = new TextRange(RTserch2.Document.ContentStart, RTserch2.Document.ContentEnd);
            // Only the added text is required here; an empty search box means the text is put at
            // the start of each file.
            if (string.IsNullOrEmpty(tr2.Text.TrimEnd('\r', '\n')))
            {
                MessageBox.Show("请填写增加内容", "提示");
                return;
            }

            // An empty box still reads as its paragraph's line break.
            var s1 = tr1.Text.TrimEnd('\r', '\n') == "" ? "" : tr1.Text;
            // s2 is the search text followed by the addition, so Replace inserts the addition
            // right after every occurrence. For example, "A\r\n" plus "B\r\n" turns each "A\r\n"
            // into "A\r\nB\r\n".
            var s2 = s1 + tr2.Text;
            var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
            foreach (var item in list)
            {
                if (item.IsSel == false)
                    continue;

                var strStart = File.ReadAllText(item.path, Encoding.Default);

                FileStream fs = new FileStream(item.path, FileMode.Create);
                StreamWriter strs = new StreamWriter(fs, Encoding.Default);
                // With no search text, the addition is written first and the original content
                // after it.
                if (string.IsNullOrEmpty(s1))
                {
                    strs.Write(s2);
                    strs.WriteLine(strStart);
                }
                else
                {
                    var strEnd = strStart.Replace(s1, s2);
                    strs.WriteLine(strEnd);
                }
                strs.Flush();
                strs.Close();
                fs.Close();
            }

            RTserch1.Document.Blocks.Clear();
            RTserch2.Document.Blocks.Clear();
            item_change(null, null);
            ShowMessageLable("增加完成");
        }

        private void BtnCommandClicked2(object sender, RoutedEventArgs e)
        {
            // A multiplier in TBchange5 or an addend in TBchange6 is required, plus the name to
            // match. TBchange1 is not checked here, but ChangeTxt2 still gives it priority when it
            // is filled.
            if (string.IsNullOrEmpty(TBchange5.Text) && string.IsNullOrEmpty(TBchange6.Text)) {
                MessageBox.Show("请填写修改内容", "提示");
                return;
            }
            if (string.IsNullOrEmpty(TBname.Text))
            {
                MessageBox.Show("请填写变量名", "提示");
                return;
            }
            if (GetHaveSel() == false) {
                MessageBox.Show("未勾选文件", "提示");
                return;
            }

            var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
            foreach (var item in list) {
                if (item.IsSel == false)
                    continue;

                ChangeTxt2(item.path);
            }

            // Only the two boxes this command uses are cleared.
            TBchange5.Text = string.Empty;
            TBchange6.Text = string.Empty;
            item_change(null, null);
            ShowMessageLable("修改完成");
        }

        /// <summary>
        /// Rewrites one file line by line, changing the second number of "a/b name rest" lines
        /// whose name equals TBname exactly and case-sensitively.
        /// </summary>
        private void ChangeTxt2(string filePath)
        {
            // The split drops empty entries, so blank lines are not written back, and every
            // remaining line has at least one character for item[0]. A file that uses bare "\n"
            // line breaks arrives as a single item.
            var arr = File.ReadAllText(filePath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            FileStream fs = new FileStream(filePath, FileMode.Create);
            StreamWriter strs = new StreamWriter(fs, Encoding.Default);

            foreach (var item in arr) {
                // Lines that start with ';', '(', '#' or ')' are copied unchanged.
                if (item[0].ToString() == ";" || item[0].ToString() == "(" || item[0].ToString() == "#" || item[0].ToString() == ")")
                {
                    strs.WriteLine(item);
                }
                else
                {
                    // The match is not anchored: it uses the first digits/digits pair followed by
                    // whitespace and a word, and the line is rebuilt only from the groups. For
                    // example, "10/200 Gold x" gives "10", "200", "Gold" and " x".
                    var regex = new Regex(@"(\d+)\/(\d+)\s+(\S+)(.*)", RegexOptions.IgnoreCase);
                    var match = regex.Match(item);
                    var getStr1 = match.Groups[1].Value;
                    var getStr2 = match.Groups[2].Value;
                    var getStr3 = match.Groups[3].Value;
                    var lastStr = match.Groups[4].Value;
                    if (!string.IsNullOrEmpty(getStr1) &&
                    !string.IsNullOrEmpty(getStr2) &&
                    !string.IsNullOrEmpty(getStr3) &&
                    TBname.Text == getStr3) {
                        // The order of priority is a fixed value from TBchange1, then the
                        // multiplier, then the addend. A multiplier that is filled in but cannot
                        // be parsed falls through to copying the line rather than trying the
                        // addend.
                        if (!string.IsNullOrEmpty(TBchange1.Text))
                        {
                            strs.WriteLine(getStr1 + "/" + TBchange1.Text + " " + getStr3 + lastStr);
                            continue;
                        }
                        else if (!string.IsNullOrEmpty(TBchange5.Text))
                        {
                            if (double.TryParse(TBchange5.Text, out double changeInt) && double.TryParse(getStr2, out double getInt))
                            {
                                // Example: 200 × 0.5 gives 100, while 3 × 0.2 gives 0.6, which the
                                // cast truncates to 0 and the next line raises to the floor of 1.
                                var endInt = (int)(getInt * changeInt);
                                endInt = endInt < 1 ? 1 : endInt;
                                strs.WriteLine(string.Format("{0}/{1} {2}{3}", getStr1, endInt, getStr3, lastStr));
                                continue;
                            }
                        }
                        else if (!string.IsNullOrEmpty(TBchange6.Text) && int.TryParse(TBchange6.Text, out int changeInt2) && int.TryParse(getStr2, out int getInt2))
                        {
                            // Example: 5 + (−10) gives −5, which is clamped to 1. Both values must
                            // parse as int, so "1.5" in TBchange6 makes this branch be skipped.
                            var endInt2 = getInt2 + changeInt2;
                            endInt2 = endInt2 < 1 ? 1 : endInt2;
                            strs.WriteLine(string.Format("{0}/{1} {2}{3}", getStr1, endInt2, getStr3, lastStr));
                            continue;
                        }
                    }

                    // Reached when the line does not match, the name differs, or no change
                    // applies.
                    strs.WriteLine(item);
                }
            }

            strs.Flush();
            strs.Close();
            fs.Close();
        }

        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            // One of the three modes is required: a fixed value, a multiplier or an addend.
            if (string.IsNullOrEmpty(TBchange1.Text) && string.IsNullOrEmpty(TBchange2.Text) && string.IsNullOrEmpty(TBchange3.Text))
            {
                MessageBox.Show("请填写修改内容", "提示");
                return;
            }
            if (GetHaveSel() == false)
            {
                MessageBox.Show("未勾选文件", "提示");
                return;
            }

            var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
            foreach (var item in list)
            {
                if (item.IsSel == false)
                    continue;

                ChangeTxt(item.path);
            }

            TBchange1.Text = string.Empty;
            TBchange2.Text = string.Empty;
            TBchange3.Text = string.Empty;
            item_change(null, null);
            ShowMessageLable("修改完成");
        }

        /// <summary>
        /// Walks the file as a small state machine. '#' header lines set typeIndex for the block
        /// they open, a ')' line resets it to 0, and data lines change only when CBtype selects
        /// that block type or index 6, which selects all types.
        /// </summary>
        private void ChangeTxt(string filePath)
        {
            // Putting a space into each "\n\r" keeps blank lines: "a\r\n\r\nb" becomes "a\r\n
            // \r\nb", which splits into "a", " " and "b", and the whitespace item is then written
            // as an empty line.
            var arr = File.ReadAllText(filePath, Encoding.Default).Replace("\n\r", "\n \r").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            FileStream fs = new FileStream(filePath, FileMode.Create);
            StreamWriter strs = new StreamWriter(fs, Encoding.Default);

            // The typeIndex values are 0 outside any block, 1 for #CHILD, 2 for #CHILD with
            // random, 3 for #CASE, 4 for #CASE with random and 5 for #IF.
            var typeIndex = 0;
            // Set after a selected random #CASE header so that the next content line is treated as
            // that block's bare number.
            var isFirstIn = false;
            foreach (var item in arr) {
                if (string.IsNullOrWhiteSpace(item))
                {
                    strs.WriteLine("");
                }
                else if (item[0].ToString() == ";" || item[0].ToString() == "(")
                {
                    strs.WriteLine(item);
                }
                else if (isFirstIn)
                {
                    // The flag is cleared at once so only one line is handled this way. This test
                    // comes before the '#' test, so a '#' line in that position fails the number
                    // parse and is copied.
                    isFirstIn = false;
                    // Example: "100" with multiplier 1.5 gives 150, and with addend −200 gives
                    // −100, which is raised to 1. The sum stays a double, so "2.5" plus 1 is
                    // written as "3.5".
                    if (double.TryParse(item, out double getInt1)) {
                        if (!string.IsNullOrEmpty(TBchange1.Text))
                        {
                            strs.WriteLine(TBchange1.Text);
                            continue;
                        }
                        else if (!string.IsNullOrEmpty(TBchange2.Text))
                        {
                            if (double.TryParse(TBchange2.Text, out double changeInt) )
                            {
                                var endInt = (int)(getInt1 * changeInt);
                                endInt = endInt < 1 ? 1 : endInt;
                                strs.WriteLine(string.Format("{0}", endInt));
                                continue;
                            }
                        }
                        else if (!string.IsNullOrEmpty(TBchange3.Text) && int.TryParse(TBchange3.Text, out int changeInt2))
                        {
                            var endInt2 = getInt1 + changeInt2;
                            endInt2 = endInt2 < 1 ? 1 : endInt2;
                            strs.WriteLine(string.Format("{0}", endInt2));
                            continue;
                        }
                    }
                    // A line that is not a number, or that no change applies to, stays as it is.
                    strs.WriteLine(item);
                }
                else if (item[0].ToString() == "#")
                {
                    // The tests are substring checks on the lower-cased line, with "child" tested
                    // before "case" and "if". A header that contains several of these words takes
                    // the first branch that matches.
                    if (item.ToLower().Contains("child")) {
                        if (item.ToLower().Contains("random")) {
                            typeIndex = 2;
                        }
                        else {
                            typeIndex = 1;
                        }

                        // A #CHILD header carries its own numbers, so the header is rewritten
                        // rather than the lines inside the block. This regex needs the literal
                        // #CHILD (any case) followed by whitespace, and the rebuilt line always
                        // uses upper-case "#CHILD".
                        if (CBtype.SelectedIndex == typeIndex || CBtype.SelectedIndex == 6)
                        {
                            var regex = new Regex(@"#CHILD\s+(\d+)\/(\d+)(.*)", RegexOptions.IgnoreCase);
                            var match = regex.Match(item);
                            var getStr1 = match.Groups[1].Value;
                            var getStr2 = match.Groups[2].Value;
                            var lastStr = match.Groups[3].Value;
                            if (!string.IsNullOrEmpty(getStr1) && !string.IsNullOrEmpty(getStr2))
                            {
                                if (!string.IsNullOrEmpty(TBchange1.Text))
                                {
                                    strs.WriteLine("#CHILD " + getStr1 + "/" + TBchange1.Text + lastStr);
                                    continue;
                                }
                                else if (!string.IsNullOrEmpty(TBchange2.Text))
                                {

                                    if (double.TryParse(TBchange2.Text, out double changeInt) && double.TryParse(getStr2, out double getInt))
                                    {
                                        var endInt = (int)(getInt * changeInt);
                                        endInt = endInt < 1 ? 1 : endInt;
                                        strs.WriteLine(string.Format("#CHILD {0}/{1}{2}", getStr1, endInt, lastStr));
                                        continue;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(TBchange3.Text) && int.TryParse(TBchange3.Text, out int changeInt2) && int.TryParse(getStr2, out int getInt2))
                                {
                                    var endInt2 = getInt2 + changeInt2;
                                    endInt2 = endInt2 < 1 ? 1 : endInt2;
                                    strs.WriteLine(string.Format("#CHILD {0}/{1}{2}", getStr1, endInt2, lastStr));
                                    continue;
                                }
                            }
                        }
                    }
                    else if(item.ToLower().Contains("case")) {
                        if (item.ToLower().Contains("random")) {
                            typeIndex = 4;
                            if (CBtype.SelectedIndex == typeIndex || CBtype.SelectedIndex == 6) {
                                isFirstIn = true;
                            }
                        }
                        else {
                            typeIndex = 3;
                        }
                    }
                    else if (item.ToLower().Contains("if"))
                    {
                        // A '#' line that matches none of these words leaves typeIndex as it was.
                        // Every header that is not rewritten above is copied unchanged on the next
                        // line.
                        typeIndex = 5;
                    }
                    strs.WriteLine(item);
                }
                else if (item[0].ToString() == ")")
                {
                    // A ')' line closes the block, so the data lines that follow count as type 0
                    // until the next header.
                    typeIndex = 0;
                    strs.WriteLine(item);
                }
                else
                {
                    // Only types 0, 3 and 5 rewrite data lines. Inside #CHILD blocks and random
                    // #CASE blocks the lines are copied, because those blocks are changed through
                    // their header or their first number line.
                    if (CBtype.SelectedIndex == typeIndex || CBtype.SelectedIndex == 6)
                    {
                        switch (typeIndex)
                        {
                            case 0:
                            case 3:
                            case 5:
                                // Same pattern and groups as in ChangeTxt2, but here there is no
                                // name filter, so every matching line in a selected block changes.
                                var regex = new Regex(@"(\d+)\/(\d+)\s+(\S+)(.*)", RegexOptions.IgnoreCase);
                                var match = regex.Match(item);
                                var getStr1 = match.Groups[1].Value;
                                var getStr2 = match.Groups[2].Value;
                                var getStr3 = match.Groups[3].Value;
                                var lastStr = match.Groups[4].Value;
                                if (!string.IsNullOrEmpty(getStr1) &&
                                !string.IsNullOrEmpty(getStr2) &&
                                !string.IsNullOrEmpty(getStr3))
                                {
                                    if (!string.IsNullOrEmpty(TBchange1.Text))
                                    {
                                        strs.WriteLine(getStr1 + "/" + TBchange1.Text + " " + getStr3 + lastStr);
                                        continue;
                                    }
                                    else if (!string.IsNullOrEmpty(TBchange2.Text))
                                    {

                                        if (double.TryParse(TBchange2.Text, out double changeInt) && double.TryParse(getStr2, out double getInt))
                                        {
                                            var endInt = (int)(getInt * changeInt);
                                            endInt = endInt < 1 ? 1 : endInt;
                                            strs.WriteLine(string.Format("{0}/{1} {2}{3}", getStr1, endInt, getStr3, lastStr));
                                            continue;
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(TBchange3.Text) && int.TryParse(TBchange3.Text, out int changeInt2) && int.TryParse(getStr2, out int getInt2))
                                    {
                                        var endInt2 = getInt2 + changeInt2;
                                        endInt2 = endInt2 < 1 ? 1 : endInt2;
                                        strs.WriteLine(string.Format("{0}/{1} {2}{3}", getStr1, endInt2, getStr3, lastStr));
                                        continue;
                                    }
                                }
                                // Leaving the switch leads to the unchanged copy below.
                                break;
                        }
                    }
                    strs.WriteLine(item);
                }
            }

            strs.Flush();
            strs.Close();
            fs.Close();
        }

        /// <summary>
        /// 是否有勾选的文件
        /// </summary>
        private bool GetHaveSel()
        {
            var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
            foreach (var item in list)
            {
                // The first ticked item ends the scan.
                if (item.IsSel)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 切换文件
        /// </summary>
        private void item_change(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is −1 when nothing is selected. The upper bound check guards against
            // an index left over after the list is replaced.
            if (name_list.SelectedIndex < 0 || name_list.SelectedIndex > name_list.Items.Count - 1)
            {
                return;
            }

            var path = (name_list.Items[name_list.SelectedIndex] as ExplodeShowInfo).path;
            // Called with nulls after each rewrite so the editor never keeps showing the text of
            // the selected file from before the edit.
            var strs = File.ReadAllText(path, Encoding.Default);
            textEditor.Text = strs;
        }

        /// <summary>
        /// 说明按钮
        /// </summary>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            explan.Visibility = explan.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void SearchClicked(object sender, RoutedEventArgs e)
        {
            // Rescanning first makes each search filter the full folder listing rather than the
            // previous result. If the folder box no longer names a directory, the current list is
            // filtered instead.
            TextBoxChange(null, null);
            var inputStr = tbSearch.Text;
            // Index 0 filters by ShowStr; any other index filters by file content, which reads
            // every listed file. Contains is case-sensitive, and an empty search keeps every item.
            if (cbSearch.SelectedIndex == 0)
            {
                var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
                ObservableCollection<ExplodeShowInfo> list2 = new ObservableCollection<ExplodeShowInfo>();
                foreach (var item in list)
                {
                    if (item.ShowStr.Contains(inputStr))
                    {
                        list2.Add(item);
                    }
                }

                name_list.ItemsSource = list2;
            }
            else
            {
                var list = name_list.ItemsSource as ObservableCollection<ExplodeShowInfo>;
                ObservableCollection<ExplodeShowInfo> list2 = new ObservableCollection<ExplodeShowInfo>();
                foreach (var item in list)
                {
                    var str = File.ReadAllText(item.path, Encoding.Default);
                    if (str.Contains(inputStr))
                    {
                        list2.Add(item);
                    }
                }

                name_list.ItemsSource = list2;
            }
        }

        private void tbSearchKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return)
            {
                SearchClicked(null, null);
            }
        }

        private void tbSearchTextChange(object sender, TextChangedEventArgs e)
        {
            // Clearing the search box restores the full list without pressing search.
            if (string.IsNullOrEmpty(tbSearch.Text))
            {
                TextBoxChange(null, null);
            }
        }

        private void BtnSaveClicked(object sender, RoutedEventArgs e)
        {
            // Saves to the selected list item, which is the file item_change loaded into the
            // editor.
            var info = name_list.SelectedItem as ExplodeShowInfo;
            if (info == null)
            {
                return;
            }
            var path = info.path;
            var fileStr = textEditor.Text;

            FileStream fs = new FileStream(path, FileMode.Create);
            StreamWriter strs = new StreamWriter(fs, Encoding.Default);
            // WriteLine adds a line break after the editor text, so the file ends with one more
            // break than the editor shows.
            strs.WriteLine(fileStr);
            strs.Flush();
            strs.Close();
            fs.Close();

            ShowMessageLable("保存成功");
        }

        private void TextEditorKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Control bit is tested, so Ctrl+Shift+S also saves.
            bool IsCtrlPress = ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
            if (IsCtrlPress && e.Key == Key.S)
            {
                BtnSaveClicked(null, null);
            }
        }

        private void ItemDoubleClick(object sender, MouseButtonEventArgs e) {
            var info = name_list.SelectedItem as ExplodeShowInfo;
            if (info == null)
            {
                return;
            }
            var path = info.path;
            // Process.Start on a file path opens it with the program Windows associates with that
            // file type.
            System.Diagnostics.Process.Start(path);
        }
    }
}
