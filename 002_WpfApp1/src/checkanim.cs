/*
 * Lets a user browse the animations and images of monsters, NPCs, items and equipment from two
 * chosen folders: textBox1 is the client resource root and textBox2 the server data root.
 * Spreadsheet tables under the data root are read into a list of AnimInfo entries, and selecting
 * an entry loads and shows its pictures. Category buttons pick which table fills the list, and a
 * type combo box narrows items and equipment by their stdMode column. Sprite-sheet frames are
 * located through .plist files beside each PNG, cropped with System.Drawing and shown in WPF Image
 * controls, while three WinForms timers loop up to three effect sheets. Shared fields such as
 * plistDir, effectDir, guangzhuDic and the sfx lists carry the current selection between the list,
 * combo box and timer handlers, so MainLoaded must have run before any of them.
 */
using log4net.Util;
using Newtonsoft.Json;
using NPOI.HPSF;
using NPOI.SS.Formula.Functions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using WpfApp1.tools;
using static System.Collections.Specialized.BitVector32;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
/// <summary>
/// 查看动画资源
/// </summary>

namespace WpfApp1
{
    public partial class CheckAnim : Window
    {
        /// <summary>
        /// Native GDI call used by RushShowImage to free the HBITMAP that Bitmap.GetHbitmap
        /// allocates. Disposing the managed Bitmap does not release that handle, so each frame
        /// drawn needs one matching call.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Key under which Util saves and restores the two folder paths, paired with the names
        /// "input" and "input2".
        /// </summary>
        private const String FolderName = "CheckAnim";

        /// <summary>
        /// Name of the selected category button ("monster", "npc", "item" or "equip"), or empty. It
        /// is compared with Button.Name so that a second click on the same button does not reload
        /// the list.
        /// </summary>
        String nowSelName;
        /// <summary>
        /// Frames of the selected entry's appearance sheet, keyed by frame name. It is null until
        /// an entry with an appearance is picked, and the direction and sex handlers treat null as
        /// nothing to redraw.
        /// </summary>
        Dictionary<String, FindPngInfo> plistDir;
        /// <summary>
        /// Frames of the selected entry's extra animation sheet (anicount). It is cleared on every
        /// selection and replaced when the entry has such a sheet.
        /// </summary>
        Dictionary<String, FindPngInfo> effectDir = new Dictionary<String, FindPngInfo>();
        /// <summary>
        /// Hides the message banner 1.5 seconds after ShowMessageLable last ran.
        /// </summary>
        private System.Windows.Forms.Timer _timerGetTime2;
        /// <summary>
        /// Background of the category buttons that are not selected.
        /// </summary>
        System.Windows.Media.SolidColorBrush myBrush1 = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
        /// <summary>
        /// Highlight for the selected category button. Its alpha of 200 makes it slightly
        /// see-through.
        /// </summary>
        System.Windows.Media.SolidColorBrush myBrush2 = new SolidColorBrush(Color.FromArgb(200, 150, 150, 255));
        /// <summary>
        /// Position in fileinfo_list of the last search hit, or -1 when the next search should
        /// start at the top. FindClick only looks at items after it.
        /// </summary>
        double nowSelIndex = -1;
        /// <summary>
        /// Top-left anchors on the preview canvas. Each picture's Margin is computed from one of
        /// these points.
        /// </summary>
        Point imgPoint1 = new Point(148, 190);
        Point imgPoint2 = new Point(439, 526);
        Point imgPointSfx2 = new Point(504, 420);

        Point imgPoint3 = new Point(402, +44);
        Point imgPoint4 = new Point(94, 526);
        Point imgPointSfx4 = new Point(120, 550);
        /// <summary>
        /// Maps a buff id from the buff table to the number after '#' in that row. It is rebuilt
        /// each time the item or equipment category is chosen, and RushItemList and RushEquipList
        /// read it.
        /// </summary>
        Dictionary<String, int> guangzhuDic;

        /// <summary>
        /// Each timer steps one looping effect. Timer 2 plays the sEffect sheet, timer 3 the
        /// bEffect sheet and timer 4 the guangzhu sheet.
        /// </summary>
        private System.Windows.Forms.Timer showImageEffect2Time;
        private System.Windows.Forms.Timer showImageEffect3Time;
        private System.Windows.Forms.Timer showImageEffect4Time;

        /// <summary>
        /// Frames of each effect sheet in the order the plist lists them, so the matching timer can
        /// index them by position.
        /// </summary>
        List<FindPngInfo> sfx2Plist;
        List<FindPngInfo> sfx3Plist;
        List<FindPngInfo> sfx4Plist;

        /// <summary>
        /// Next frame to show for each effect. The timer handler wraps it to 0 once it passes the
        /// end of its list, and it keeps its value when a new entry is selected.
        /// </summary>
        int sfx2Index = 0;
        int sfx3Index = 0;
        int sfx4Index = 0;

        /// <summary>
        /// Placement read from equip_offest.txt for the player_show picture. It is copied to tlt's
        /// X and Y and reset to (0,0) on each selection.
        /// </summary>
        Point equipPointOffset = new Point(0, 0);
        /// <summary>
        /// Filter tables that map a display label to a '|'-separated list of stdMode values.
        /// checkDic1 serves the item list and checkDic2 the equipment list; an empty value means no
        /// filter.
        /// </summary>
        Dictionary<String, String> checkDic1;
        Dictionary<String, String> checkDic2;
        /// <summary>
        /// Last filter label applied, so that a repeated SelectionChanged with the same label does
        /// not read the table again.
        /// </summary>
        private String _selStr;

        public CheckAnim()
        {
            this.InitializeComponent();
            this.Title += Util.GetWebsiteStr();
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // Restores the saved client and data folders. A path that no longer exists is blanked,
            // so BtnSelClicked reports it instead of reading from it.
            this.textBox1.Text = Util.GetFolderPath(FolderName, "input");
            this.textBox2.Text = Util.GetFolderPath(FolderName, "input2");
            if (!Directory.Exists(textBox1.Text))
            {
                textBox1.Text = String.Empty;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                textBox2.Text = String.Empty;
            }
            // Timers and filter tables are built here rather than in the constructor, so the list,
            // combo box and selection handlers depend on Loaded having fired first.
            InitShowTimer();
            InitCheckDic();
            showImageEffect2Time = new System.Windows.Forms.Timer();
            this.showImageEffect2Time.Tick += new System.EventHandler(showImageEffect2HandleTime);
            // At 50 ms per tick each effect plays at up to 20 frames a second. A WinForms timer
            // ticks on the UI thread, so the handlers can set Image sources directly.
            this.showImageEffect2Time.Interval = 50;

            showImageEffect3Time = new System.Windows.Forms.Timer();
            this.showImageEffect3Time.Tick += new System.EventHandler(showImageEffect3HandleTime);
            this.showImageEffect3Time.Interval = 50;

            showImageEffect4Time = new System.Windows.Forms.Timer();
            this.showImageEffect4Time.Tick += new System.EventHandler(showImageEffect4HandleTime);
            this.showImageEffect4Time.Interval = 50;
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this window opens a new MainWindow centred over it. For example, a 1200-wide
            // window at Left 100 with an 800-wide main window gives Left = 100 + (1200 - 800) / 2
            // = 300.
            MainWindow main = new MainWindow();
            main.Left = this.Left + (this.Width - main.Width) / 2;
            main.Top = this.Top + (this.Height - main.Height) / 2;
            main.Show();
        }

        private void TextBoxChange1(object sender, TextChangedEventArgs e)
        {
            // Every edit is written straight back through Util, including the restore in
            // MainLoaded and any blanking, so the last path shown is the one remembered.
            Util.SaveFolderPath(FolderName, "input", this.textBox1.Text);
        }

        private void TextBoxChange2(object sender, TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "input2", this.textBox2.Text);
        }

        private void OpenFileClick(object sender, RoutedEventArgs e)
        {
            // Only fills the text box and does not check the folder. The TextChanged handler then
            // saves the path.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            dialog.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.textBox1.Text = dialog.SelectedPath;
            }
        }
        private void OpenFileClick2(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "请选择文件夹";
            dialog.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.textBox2.Text = dialog.SelectedPath;
            }
        }

        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            // Runs when the fade-out from HandleTime2 ends, so the transparent banner is also
            // hidden and drops out of layout hit testing.
            mesShow.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// 初始化提示隐藏计时器
        /// </summary>
        private void InitShowTimer()
        {
            this._timerGetTime2 = new System.Windows.Forms.Timer();
            this._timerGetTime2.Tick += new EventHandler(HandleTime2);
            // Fires only once per message, because HandleTime2 stops the timer before it starts
            // the fade.
            this._timerGetTime2.Interval = 1500;
        }

        public void HandleTime2(Object myObject, EventArgs myEventArgs)
        {
            _timerGetTime2.Stop();
            // Fades the banner from fully opaque to transparent over 0.3 s.
            // AnimationHeightCompleted then hides it.
            DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            da.Completed += new EventHandler(AnimationHeightCompleted);
            this.mesShow.BeginAnimation(OpacityProperty, da);
        }


        private void ShowMessageLable(String str)
        {
            this.MessageLable.Content = str;
            // Opacity is reset to 0 before showing, so the fade-in starts from invisible even if
            // an earlier banner was half faded.
            this.mesShow.Opacity = 0;
            this.mesShow.Visibility = Visibility.Visible;
            DoubleAnimation da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            this.mesShow.BeginAnimation(OpacityProperty, da);
            // Stopping and then starting restarts the 1.5 s countdown, so a new message gets its
            // full display time rather than what remained of the old one.
            _timerGetTime2.Stop();
            _timerGetTime2.Start();
        }

        private void InitCheckDic()
        {
            // Keys are the labels shown in CbType, and values are matched against column 2
            // (stdMode) of the tables. RushCbInfo lists keys in the order they were added, so
            // SelectedIndex 0 picks the first entry, whose value is empty.
            checkDic1 = new Dictionary<String, String>();
            checkDic1.Add("全部", "");
            checkDic1.Add("货币", "41");
            checkDic1.Add("药品", "0");
            checkDic1.Add("卷轴", "2|3");
            checkDic1.Add("技能", "4");
            checkDic1.Add("触发", "31");
            checkDic1.Add("杂物", "43|44|45|46|42");
            checkDic1.Add("准星", "47|50|51");
            checkDic1.Add("称号", "70");

            // Same format as checkDic1, but for the equipment table. A value can appear in both
            // tables, as 50 and 70 do.
            checkDic2 = new Dictionary<String, String>();
            checkDic2.Add("全部", "");
            checkDic2.Add("男衣", "10");
            checkDic2.Add("女衣", "11");
            checkDic2.Add("武器", "5|6");
            checkDic2.Add("勋章", "30|29");
            checkDic2.Add("项链", "19|20|21");
            checkDic2.Add("头盔", "15");
            checkDic2.Add("手镯", "24|26");
            checkDic2.Add("戒指", "22|23");
            checkDic2.Add("毒符", "25");
            checkDic2.Add("腰带", "54|64");
            checkDic2.Add("鞋子", "52|62");
            checkDic2.Add("宝石", "53|63|7");
            checkDic2.Add("斗笠", "16|50");
            checkDic2.Add("军鼓", "65");
            checkDic2.Add("马牌", "28");
            checkDic2.Add("盾牌", "48|12");
            checkDic2.Add("时装", "66|67|68|69|71|94|75|76|77|78|79|80|81|82|83|84|85|86|87|88|89|90|91|92|93");
            checkDic2.Add("生肖", "100|101|102|103|104|105|106|107|108|109|110|111");
            checkDic2.Add("称号", "70");
        }

        private void RushCbInfo()
        {
            // Only the item and equipment categories have filter tables; any other category gets
            // an empty combo box.
            if (nowSelName=="item")
            {
                List<String> teamList = new List<string>();
                foreach (KeyValuePair<String, String> pair in checkDic1)
                {
                    teamList.Add(pair.Key);
                }
                CbType.ItemsSource = teamList;
            }
            else if (nowSelName == "equip")
            {
                List<String> teamList = new List<string>();
                foreach (KeyValuePair<String, String> pair in checkDic2)
                {
                    teamList.Add(pair.Key);
                }
                CbType.ItemsSource = teamList;
            }
            else
            {
                CbType.ItemsSource = null;
            }
            // Selecting index 0 raises CbTypeChange. With ItemsSource null there is no value, and
            // that handler returns at once.
            CbType.SelectedIndex = 0;
        }

        private void BtnSelClicked(object sender, RoutedEventArgs e)
        {
            // Both folders must exist before any table is read, because every list path is built
            // from textBox2 and every image path from textBox1.
            if (!Directory.Exists(textBox1.Text))
            {
                System.Windows.MessageBox.Show("客户端路径不存在",  "错误");
                return;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                System.Windows.MessageBox.Show("版本目录不存在",  "错误");
                return;
            }
            // All four category buttons are reset to the plain brush before the chosen one is
            // highlighted.
            this.monster.Background = this.myBrush1;
            this.item.Background = this.myBrush1;
            this.npc.Background = this.myBrush1;
            this.equip.Background = this.myBrush1;
            // A null sender only clears the selection name, so the next button click reloads its
            // list even if it is the same category.
            if (sender==null)
            {
                nowSelName = String.Empty;
                return;
            }
            Button sel = (Button)sender;
            // Clicking the category that is already selected does nothing, which keeps the current
            // list and selection.
            if (sel.Name==nowSelName)
            {
                return;
            }

            nowSelName = sel.Name;
            sel.Background = this.myBrush2;
            // The type filter is hidden by default and shown again below only for items and
            // equipment.
            this.CbType.Visibility = Visibility.Hidden;
            this.CbTypeLab.Visibility = Visibility.Hidden;
            // Equipment previews start at direction index 2 and other categories at 0. Setting the
            // index raises CbSelChange, which redraws the current plistDir if one is loaded.
            if (nowSelName == "equip")
            {
                this.CbDir.SelectedIndex = 2;
            }
            else
            {
                this.CbDir.SelectedIndex = 0;
            }
            if (nowSelName == "monster")
            {
                RushMonsterList();
            }
            else if (nowSelName == "npc")
            {
                RushNpcList();
            }
            else if (nowSelName == "item")
            {
                CbType.Visibility = Visibility.Visible;
                CbTypeLab.Visibility = Visibility.Visible;
                // The buff table must be loaded before the item or equipment list, because those
                // readers look up each row's column 22 in guangzhuDic.
                InitGuangzhuDic();
                RushItemList(null);
            }
            else if (nowSelName == "equip")
            {
                CbType.Visibility = Visibility.Visible;
                CbTypeLab.Visibility = Visibility.Visible;
                InitGuangzhuDic();
                RushEquipList(null);
            }
            // The filter choices are refreshed last, after the unfiltered list is already in
            // place.
            RushCbInfo();

        }

        private void RushMonsterList() {
            // The monster table lives in the data folder chosen in textBox2. If the file is
            // missing, the current list is left untouched.
            string tablePath = System.IO.Path.Combine(Path.Combine(this.textBox2.Text, "Mir200/Envir/Data"), "cfg_monster.xls");
            ObservableCollection<AnimInfo> teamList = new ObservableCollection<AnimInfo>();
            if (!File.Exists(tablePath))
            {
                System.Windows.MessageBox.Show(tablePath + "不存在!",  "错误");
                return;
            }
            NPOIHelper npoidxh = new NPOIHelper(tablePath);
            try
            {
                NPOI.SS.UserModel.ISheet sheet = npoidxh.ReadOnlydXml(false);
                for (int rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    NPOI.SS.UserModel.IRow row = sheet.GetRow(rowIndex);
                    // Reading stops at the first missing row or the first row with no first cell,
                    // so rows after a gap are never listed.
                    if (row == null || row.GetCell(0) == null)
                    {
                        break;
                    }

                    string id = row.GetCell(0).ToString();

                    // Rows whose id contains "//" or is not an integer, such as header or
                    // commented-out rows, are skipped.
                    if (!id.Contains("//"))
                    {
                        if (Int32.TryParse(id, out int result))
                        {
                            // Column 1 is the display name and column 4 the appearance number. A
                            // row named Deer with appearance 25 appears in the list as "Deer(25)".
                            string monsterName = row.GetCell(1)?.ToString();
                            string appr = row.GetCell(4)?.ToString();
                            AnimInfo animInfo = new AnimInfo(monsterName + "(" + appr + ")");
                            animInfo.appr = appr;
                            animInfo.apprType = "monster";
                            teamList.Add(animInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read error shows a message, and the rows gathered before the error are still
                // shown below.
                System.Windows.MessageBox.Show(tablePath + "表错误!",  "提示");
            }
            this.fileinfo_list.ItemsSource = teamList;
        }

        private void RushNpcList()
        {
            // Uses the same reading rules as RushMonsterList, but against the NPC table, with the
            // appearance in column 7.
            string tablePath = System.IO.Path.Combine(Path.Combine(this.textBox2.Text, "Mir200/Envir/Data"), "cfg_npclist.xls");
            ObservableCollection<AnimInfo> teamList = new ObservableCollection<AnimInfo>();
            if (!File.Exists(tablePath))
            {
                System.Windows.MessageBox.Show(tablePath + "不存在!",  "错误");
                return;
            }
            NPOIHelper npoidxh = new NPOIHelper(tablePath);
            try
            {
                NPOI.SS.UserModel.ISheet sheet = npoidxh.ReadOnlydXml(false);
                for (int rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    NPOI.SS.UserModel.IRow row = sheet.GetRow(rowIndex);
                    if (row == null || row.GetCell(0) == null)
                    {
                        break;
                    }

                    string id = row.GetCell(0).ToString();

                    if (!id.Contains("//"))
                    {
                        if (Int32.TryParse(id, out int result))
                        {
                            string monsterName = row.GetCell(1)?.ToString();
                            string appr = row.GetCell(7)?.ToString();
                            AnimInfo animInfo = new AnimInfo(monsterName + "(" + appr + ")");
                            animInfo.appr = appr;
                            animInfo.apprType = "npc";
                            teamList.Add(animInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(tablePath + "表错误!",  "提示");
            }
            this.fileinfo_list.ItemsSource = teamList;
        }

        private void RushItemList(Dictionary<String, bool> selTypeDic)
        {
            // Builds the item list from the item table. When selTypeDic is set, only rows whose
            // column 2 (stdMode) is one of its keys are kept; when it is null, every row is kept.
            string tablePath = System.IO.Path.Combine(Path.Combine(this.textBox2.Text, "Mir200/Envir/Data"), "cfg_item.xls");
            ObservableCollection<AnimInfo> teamList = new ObservableCollection<AnimInfo>();
            if (!File.Exists(tablePath))
            {
                System.Windows.MessageBox.Show(tablePath + "不存在!", "错误");
                return;
            }
            NPOIHelper npoidxh = new NPOIHelper(tablePath);
            try
            {
                NPOI.SS.UserModel.ISheet sheet = npoidxh.ReadOnlydXml(false);
                for (int rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    NPOI.SS.UserModel.IRow row = sheet.GetRow(rowIndex);
                    if (row == null || row.GetCell(0) == null)
                    {
                        break;
                    }

                    string id = row.GetCell(0).ToString();

                    if (!id.Contains("//"))
                    {
                        if (Int32.TryParse(id, out int result))
                        {
                            string type = row.GetCell(2)?.ToString();
                            // selTypeDic is used as a set: only whether the key is present
                            // matters, and the bool is ignored.
                            if (selTypeDic == null || selTypeDic.TryGetValue(type, out bool va))
                            {
                                string monsterName = row.GetCell(1)?.ToString();
                                string look = row.GetCell(8)?.ToString();
                                // Column 22 holds a buff id. It becomes guangzhu only when
                                // InitGuangzhuDic stored that id; otherwise AnimInfo keeps its own
                                // default.
                                string guangzhu = row.GetCell(22)?.ToString();
                                string sEffect = row.GetCell(24)?.ToString();
                                string bEffect = row.GetCell(25)?.ToString();
                                // The label shows the look value, for example "Sword(30042)".
                                AnimInfo animInfo = new AnimInfo(monsterName + "(" + look + ")");
                                // Fields are assigned only for non-null cells, so an empty cell
                                // keeps whatever value AnimInfo starts with.
                                if (look != null)
                                {
                                    animInfo.look = look;
                                }
                                if (type != null)
                                {
                                    animInfo.stdMode = type;
                                }
                                if (sEffect != null)
                                {
                                    animInfo.sEffect = sEffect;
                                }
                                if (bEffect != null)
                                {
                                    animInfo.bEffect = bEffect;
                                }
                                if (guangzhu != null && guangzhuDic.TryGetValue(guangzhu, out int value))
                                {
                                    animInfo.guangzhu = value;
                                }
                                teamList.Add(animInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(tablePath + "表错误!", "提示");
            }
            this.fileinfo_list.ItemsSource = teamList;
        }

        //cfg_equip.xls
        private void RushEquipList(Dictionary<String, bool> selTypeDic)
        {
            // Reads the equipment table the same way as RushItemList. It also reads column 3
            // (appr) and column 5 (anicount), and uses stdMode to choose the anim folder and sex
            // for the previews.
            string tablePath = System.IO.Path.Combine(Path.Combine(this.textBox2.Text, "Mir200/Envir/Data"), "cfg_equip.xls");
            ObservableCollection<AnimInfo> teamList = new ObservableCollection<AnimInfo>();
            if (!File.Exists(tablePath))
            {
                System.Windows.MessageBox.Show(tablePath + "不存在!", "错误");
                return;
            }
            NPOIHelper npoidxh = new NPOIHelper(tablePath);
            try
            {
                NPOI.SS.UserModel.ISheet sheet = npoidxh.ReadOnlydXml(false);
                for (int rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    NPOI.SS.UserModel.IRow row = sheet.GetRow(rowIndex);
                    if (row == null || row.GetCell(0) == null)
                    {
                        break;
                    }

                    string id = row.GetCell(0).ToString();

                    if (!id.Contains("//"))
                    {
                        if (Int32.TryParse(id, out int result))
                        {
                            string type = row.GetCell(2)?.ToString();
                            if (selTypeDic == null || selTypeDic.TryGetValue(type, out bool va))
                            {
                                string monsterName = row.GetCell(1)?.ToString();
                                string appr = row.GetCell(3)?.ToString();
                                string anicount = row.GetCell(5)?.ToString();
                                string look = row.GetCell(8)?.ToString();
                                string guangzhu = row.GetCell(22)?.ToString();
                                string sEffect = row.GetCell(24)?.ToString();
                                string bEffect = row.GetCell(25)?.ToString();
                                AnimInfo animInfo = new AnimInfo(monsterName + "(" + look + ")");
                                if (look != null)
                                {
                                    animInfo.look = look;
                                }
                                if (anicount != null)
                                {
                                    animInfo.anicount = anicount;
                                }
                                if (type != null)
                                {
                                    animInfo.stdMode = type;
                                }
                                if (sEffect != null)
                                {
                                    animInfo.sEffect = sEffect;
                                }
                                if (bEffect != null)
                                {
                                    animInfo.bEffect = bEffect;
                                }
                                if (guangzhu != null && guangzhuDic.TryGetValue(guangzhu, out int value))
                                {
                                    animInfo.guangzhu = value;
                                }
                                // sex fills the "_{sex}_0.png" part of the animation file names.
                                // stdMode 11 sets it to 1, and every other stdMode sets it to 0.
                                animInfo.sex = "0";
                                if (type == "11")
                                {
                                    animInfo.sex = "1";
                                }
                                // Only stdMode 10, 11, 5 and 15 get an appearance sheet. 10 and 11
                                // use anim/player, with a wings sheet for anicount; 5 uses
                                // anim/weapon for both; 15 uses anim/hair and has no anicount
                                // type.
                                if (type == "10" || type == "11")
                                {
                                    animInfo.appr = appr;
                                    animInfo.apprType = "player";
                                    animInfo.anicountType = "wings";
                                }
                                if (type=="5")
                                {
                                    animInfo.appr = appr;
                                    animInfo.apprType = "weapon";
                                    animInfo.anicountType = "weapon";
                                }
                                if (type == "15")
                                {
                                    animInfo.appr = appr;
                                    animInfo.apprType = "hair";
                                }
                                teamList.Add(animInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(tablePath + "表错误!",  "提示");
            }
            this.fileinfo_list.ItemsSource = teamList;
        }

        private void item_change(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the -1 index that is raised when the list is replaced or cleared.
            if (fileinfo_list.SelectedIndex < 0 || fileinfo_list.SelectedIndex > fileinfo_list.Items.Count - 1)
            {
                return;
            }
            AnimInfo item = fileinfo_list.Items[fileinfo_list.SelectedIndex] as AnimInfo;
            String id = item.name;
            lbShowName.Content = id;
            // Every preview is emptied and all three effect timers are stopped first, so parts the
            // new entry lacks do not keep showing the previous entry's pictures.
            showImage1.Source = null;
            showImage2.Source = null;
            showImage3.Source = null;
            showImage4.Source = null;
            showImageEffect2.Source = null;
            showImageEffect3.Source = null;
            showImageEffect4.Source = null;
            image_open.Source = null;
            showEffect1.Source = null;
            showImageEffect2Time.Stop();
            showImageEffect3Time.Stop();
            showImageEffect4Time.Stop();
            equipPointOffset = new Point(0, 0);
            // plistDir goes back to null, which CbSelChange and CbSexChange read as nothing to
            // redraw when this entry has no appearance.
            plistDir = null;
            effectDir.Clear();

            if (!String.IsNullOrEmpty(item.appr) && int.TryParse(item.appr, out int apprr))
            {
                // Appearance numbers are zero-padded to four digits. appr 123 with apprType player
                // and sex 1 gives anim\player\player_0123_1_0.png under the client folder.
                string serPngName = string.Format("{0:D4}", apprr);
                string png = System.IO.Path.Combine(this.textBox1.Text, "anim\\" + item.apprType +"\\" + item.apprType + "_" + serPngName + "_" + item.sex + "_0.png");
                // ReadPlistFile returns an empty dictionary when the matching .plist is missing,
                // and then nothing is drawn.
                plistDir = this.ReadPlistFile(png);
                if (plistDir.Count>0)
                {
                    // Picks the frame for the current direction, or falls back to the first frame.
                    FindPngInfo pmes = GetNowPlistMes();
                    if (pmes!=null)
                    {
                        RushShowImage(pmes, showImage1, imgPoint1);
                    }
                }
            }

            // The anicount sheet is drawn at the same anchor as the appearance, into showEffect1,
            // whose visibility Cb3Click toggles.
            if (!String.IsNullOrEmpty(item.anicount) && int.TryParse(item.anicount, out int anicountt))
            {
                string serPngName = string.Format("{0:D4}", anicountt);
                string png = System.IO.Path.Combine(this.textBox1.Text, "anim\\" + item.anicountType + "\\" + item.anicountType + "_" + serPngName + "_" + item.sex + "_0.png");
                effectDir = this.ReadPlistFile(png);
                if (effectDir.Count > 0)
                {
                    FindPngInfo pmes = GetNowEffectMes();
                    if (pmes != null)
                    {
                        RushShowImage(pmes, showEffect1, imgPoint1);
                    }
                }
            }
            

            if (!String.IsNullOrEmpty(item.look) && int.TryParse(item.look, out int look))
            {
                // look packs a folder number and a file number. look 30042 gives folder 3 and file
                // 000042.png, and any look below 10000 uses folder 0.
                int dir1 = look / 10000;
                int dir2 = look % 10000;
                string serPngName = string.Format("{0:D6}", dir2);
                string itemGetPath = System.IO.Path.Combine(this.textBox1.Text, "res/item_ground/item_ground_"+ dir1.ToString());
                if (System.IO.Directory.Exists(itemGetPath))
                {
                    string itemGetPngPaht = System.IO.Path.Combine(itemGetPath, serPngName + ".png");
                    if (System.IO.File.Exists(itemGetPngPaht))
                    {
                        var readB = new System.Drawing.Bitmap(itemGetPngPaht, false);
                        System.Windows.Media.Imaging.BitmapImage itemGetbitmapImage = Util.BitmapToBitmapImage(readB);
                        showImage4.Source = itemGetbitmapImage;
                        showImage4.Width = readB.Width;
                        showImage4.Height = readB.Height;
                        // Centres the picture in a 52-pixel cell. A 40x30 image at imgPoint4
                        // (94,526) gets margin (100,537). Integer division rounds toward zero, and
                        // images larger than 52 pixels get a negative shift.
                        showImage4.Margin = new Thickness(imgPoint4.X + (52 - readB.Width) / 2, imgPoint4.Y + (52 - readB.Height) / 2, 0, 0);
                    }
                }
                // For stdMode values that IsNgLook accepts, a player_show picture is drawn in
                // image_open, and the showImage2 slot stays empty.
                bool isNgLook = IsNgLook(item.stdMode);
                if (isNgLook)
                {
                    string itemPlayerPath = System.IO.Path.Combine(this.textBox1.Text, "res/player_show/player_show_" + dir1.ToString());
                    if (System.IO.Directory.Exists(itemPlayerPath))
                    {
                        string itemPlayerPngPaht = System.IO.Path.Combine(itemPlayerPath, serPngName + ".png");
                        if (System.IO.File.Exists(itemPlayerPngPaht))
                        {
                            // The offset comes from equip_offest.txt in the same player_show
                            // folder and is keyed by the same six-digit name as the PNG.
                            equipPointOffset = GetEquipOffest(itemPlayerPath, serPngName);
                            var readB = new System.Drawing.Bitmap(itemPlayerPngPaht, false);
                            System.Windows.Media.Imaging.BitmapImage itemPayer = Util.BitmapToBitmapImage(readB);
                            image_open.Source = itemPayer;
                            // The offset moves tlt rather than the image's Margin, so image_open
                            // is shifted by the x and y read from the file.
                            tlt.X = equipPointOffset.X;
                            tlt.Y = equipPointOffset.Y;
                        }
                    }
                }
                string itemPath = System.IO.Path.Combine(this.textBox1.Text, "res/item/item_" + dir1.ToString());
                if (System.IO.Directory.Exists(itemPath))
                {
                    string itemPngPaht = System.IO.Path.Combine(itemPath, serPngName + ".png");
                    if (System.IO.File.Exists(itemPngPaht))
                    {
                        var readB = new System.Drawing.Bitmap(itemPngPaht, false);
                        System.Windows.Media.Imaging.BitmapImage itemBitmapImage = Util.BitmapToBitmapImage(readB);
                        if (!isNgLook)
                        {
                            showImage2.Source = itemBitmapImage;
                            showImage2.Width = readB.Width;
                            showImage2.Height = readB.Height;
                            showImage2.Margin = new Thickness(imgPoint2.X+ (52 - readB.Width) / 2, imgPoint2.Y + (52 - readB.Height) / 2, 0, 0);
                        }

                        // The same icon always fills showImage3 when the file exists, and fills
                        // showImage4 only when no ground image was found above.
                        showImage3.Source = itemBitmapImage;
                        showImage3.Width = readB.Width;
                        showImage3.Height = readB.Height;
                        showImage3.Margin = new Thickness(imgPoint3.X + (52 - readB.Width) / 2, imgPoint3.Y + (52 - readB.Height) / 2, 0, 0);
                        if (showImage4.Source==null)
                        {
                            showImage4.Source = itemBitmapImage;
                            showImage4.Width = readB.Width;
                            showImage4.Height = readB.Height;
                            showImage4.Margin = new Thickness(imgPoint4.X + (52 - readB.Width) / 2, imgPoint4.Y + (52 - readB.Height) / 2, 0, 0);
                        }
                    }
                }
            }
            // sEffectId, bEffectId and guangzhu use -1 for none. Any other value loads
            // anim\effect\sfx_{id:D4}_0.png and starts its timer; for example, id 7 gives
            // sfx_0007_0.png.
            if (item.sEffectId !=-1)
            {
                string serPngName = string.Format("{0:D4}", item.sEffectId);
                string png = System.IO.Path.Combine(this.textBox1.Text, "anim\\effect" + "\\sfx_" + serPngName  + "_0.png");
                var sfx2Dir = this.ReadPlistFile(png);
                // The dictionary values are copied into a list so that the timer can pick frames
                // by position.
                sfx2Plist = new List<FindPngInfo>();
                foreach (KeyValuePair<String, FindPngInfo> pair in sfx2Dir)
                {
                    sfx2Plist.Add(pair.Value);
                }
                showImageEffect2Time.Start();
                // The z-index is 3 when sEffectType is "0" and 1 otherwise, which decides whether
                // the effect is drawn above or below the other canvas elements, depending on their
                // own z-index.
                int z = 3;
                if (item.sEffectType!="0")
                {
                    z = 1;
                }
                Canvas.SetZIndex(showImageEffect2, z);
            }

            // Works the same as the sEffect block, but for bEffect, which
            // showImageEffect3HandleTime draws at imgPoint3.
            if (item.bEffectId != -1)
            {
                string serPngName = string.Format("{0:D4}", item.bEffectId);
                string png = System.IO.Path.Combine(this.textBox1.Text, "anim\\effect" + "\\sfx_" + serPngName + "_0.png");
                var sfx2Dir = this.ReadPlistFile(png);
                sfx3Plist = new List<FindPngInfo>();
                foreach (KeyValuePair<String, FindPngInfo> pair in sfx2Dir)
                {
                    sfx3Plist.Add(pair.Value);
                }
                showImageEffect3Time.Start();
                int z = 3;
                if (item.bEffectType != "0")
                {
                    z = 1;
                }
                Canvas.SetZIndex(showImageEffect3, z);
            }

            // The guangzhu effect plays at imgPointSfx4, and its z-index is left unchanged.
            if (item.guangzhu != -1)
            {
                string serPngName = string.Format("{0:D4}", item.guangzhu);
                string png = System.IO.Path.Combine(this.textBox1.Text, "anim\\effect" + "\\sfx_" + serPngName + "_0.png");
                var sfx2Dir = this.ReadPlistFile(png);
                sfx4Plist = new List<FindPngInfo>();
                foreach (KeyValuePair<String, FindPngInfo> pair in sfx2Dir)
                {
                    sfx4Plist.Add(pair.Value);
                }
                showImageEffect4Time.Start();
            }
        }

        /// <summary>
        /// Builds guangzhuDic from the buff table. For each integer id whose column 2 holds text
        /// containing '#', the integer after the first '#' is stored.
        /// </summary>
        private void InitGuangzhuDic() {
            guangzhuDic = new Dictionary<String, int>();
            string tablePath = System.IO.Path.Combine(Path.Combine(this.textBox2.Text, "Mir200/Envir/Data"), "cfg_buff.xls");
            NPOIHelper npoidxh = new NPOIHelper(tablePath);
            try
            {
                NPOI.SS.UserModel.ISheet sheet = npoidxh.ReadOnlydXml(false);
                for (int rowIndex = 0; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    NPOI.SS.UserModel.IRow row = sheet.GetRow(rowIndex);
                    if (row == null || row.GetCell(0) == null)
                    {
                        break;
                    }

                    string id = row.GetCell(0).ToString();

                    if (!id.Contains("//"))
                    {
                        if (Int32.TryParse(id, out int result))
                        {
                            string guangzhuInfo = row.GetCell(2)?.ToString();
                            if (guangzhuInfo!=null && !string.IsNullOrEmpty(guangzhuInfo))
                            {
                                // A value of "5#88#2" stores 88 for that id. Text with no '#' or a
                                // non-integer second part is skipped, and a repeated id keeps the
                                // last row's value.
                                string[] vs = guangzhuInfo.Split('#');
                                if (vs.Length>1)
                                {
                                    if (int.TryParse( vs[1], out int guangzhuValue))
                                    {
                                        guangzhuDic[id] = guangzhuValue;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure the dictionary keeps the ids read so far, and the list readers
                // still run once this returns.
                System.Windows.MessageBox.Show(tablePath + "表错误!", "提示");
            }
        }
        /// <summary>
        /// 获取人物位置偏移
        /// </summary>
        /// <param name="playerPath"></param>
        /// <param name="pngName"></param>
        /// <returns></returns>
        private Point GetEquipOffest(String playerPath, String pngName)
        {
            // equip_offest.txt holds JSON such as {"000042": {"x": 10, "y": -5}}, for which
            // pngName "000042" returns (10,-5).
            String path = System.IO.Path.Combine(playerPath, "equip_offest.txt");
            try
            {
                StreamReader cfgSr = File.OpenText(path);
                var re = cfgSr.ReadToEnd();
                Dictionary<String, Dictionary<String, int>> bss = JsonConvert.DeserializeObject<Dictionary<String, Dictionary<String, int>>>(re);
                cfgSr.Dispose();
                cfgSr.Close();
                if (bss.TryGetValue(pngName, out Dictionary<String, int> joo))
                {
                    if (joo.TryGetValue("x", out int x) && joo.TryGetValue("y", out int y))
                    {
                        return new Point(x, y);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // A missing file, bad JSON, an unknown name or a missing x or y all end here with
            // (0,0), which leaves the picture unshifted.
            return new Point(0, 0);
        }

        public void showImageEffect2HandleTime(Object myObject, EventArgs myEventArgs)
        {
            // Shows one frame per tick and then advances. Once the index passes the end it wraps
            // to 0, so a 5-frame list plays 0 to 4 and then starts again at 0.
            if (sfx2Plist != null && sfx2Plist.Count > 0)
            {
                if (sfx2Index > sfx2Plist.Count - 1)
                {
                    sfx2Index = 0;
                }
                FindPngInfo pmes = sfx2Plist[sfx2Index];
                RushShowImage(pmes, showImageEffect2, imgPointSfx2);
                sfx2Index++;
            }
        }

        public void showImageEffect3HandleTime(Object myObject, EventArgs myEventArgs)
        {
            if (sfx3Plist != null && sfx3Plist.Count > 0)
            {
                if (sfx3Index > sfx3Plist.Count - 1)
                {
                    sfx3Index = 0;
                }
                FindPngInfo pmes = sfx3Plist[sfx3Index];
                // Drawn at imgPoint3, the same anchor as the showImage3 icon.
                RushShowImage(pmes, showImageEffect3, imgPoint3);
                sfx3Index++;
            }
        }

        public void showImageEffect4HandleTime(Object myObject, EventArgs myEventArgs)
        {
            if (sfx4Plist != null && sfx4Plist.Count > 0)
            {
                if (sfx4Index > sfx4Plist.Count - 1)
                {
                    sfx4Index = 0;
                }
                FindPngInfo pmes = sfx4Plist[sfx4Index];
                // Drawn at imgPointSfx4.
                RushShowImage(pmes, showImageEffect4, imgPointSfx4);
                sfx4Index++;
            }
        }

        /// <summary>
        /// 获取攻击动画
        /// </summary>
        /// <returns></returns>
        private FindPngInfo GetNowPlistMes() {
            // Returns null only for an empty sheet; otherwise some frame is always returned.
            if (plistDir.Count == 0)
            {
                return null;
            }
            foreach (KeyValuePair<String, FindPngInfo> pair in plistDir)
            {
                String key = pair.Key;
                // Frame names are split on '_' and the second-to-last part is compared with the
                // direction index. For example, run_2_05.png splits into run, 2 and 05.png, so it
                // matches direction 2.
                string[] values = key.Split('_');
                int dirInt = this.CbDir.SelectedIndex;
                if (dirInt.ToString() == values[values.Length - 2])
                {
                    return pair.Value;
                }
            }
            // No frame matched the direction, so the first frame the dictionary enumerates is used
            // instead.
            return plistDir.First().Value;
        }

        /// <summary>
        /// 获取特效
        /// </summary>
        /// <returns></returns>
        private FindPngInfo GetNowEffectMes()
        {
            // Uses the same direction matching and fallback as GetNowPlistMes, but against
            // effectDir.
            if (effectDir.Count == 0)
            {
                return null;
            }
            foreach (KeyValuePair<String, FindPngInfo> pair in effectDir)
            {
                String key = pair.Key;
                string[] values = key.Split('_');
                int dirInt = this.CbDir.SelectedIndex;
                if (dirInt.ToString() == values[values.Length - 2])
                {
                    return pair.Value;
                }
            }
            return effectDir.First().Value;
        }

        private void FindClick(object sender, RoutedEventArgs e)
        {
            // setIndex counts items from 0. Items at or before nowSelIndex are skipped, so each
            // click finds the next match after the previous hit.
            double setIndex = -1;
            foreach (object o in fileinfo_list.Items)
            {
                setIndex += 1;
                if (setIndex <= nowSelIndex)
                {
                    continue;
                }
                AnimInfo animInfo = o as AnimInfo;
                var temp = animInfo.name;
                // A plain, case-sensitive substring match on the display name. An empty search
                // text matches the first item after the last hit.
                if (temp.Contains(find_text.Text))
                {
                    fileinfo_list.SelectedItem = o;
                    fileinfo_list.ScrollIntoView(o);
                    nowSelIndex = setIndex;
                    return;
                }
            }
            // No match was found after the last hit, so the message is shown and nowSelIndex is
            // reset, and the next click wraps to the top.
            ShowMessageLable("向下未找到!");
            nowSelIndex = -1;
        }

        /// <summary>
        /// ui上的选项发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbSelChange(object sender, SelectionChangedEventArgs e)
        {
            // Redraws the appearance and the extra animation for the new direction. Nothing
            // happens before an entry with an appearance sheet is loaded or while the box has no
            // text.
            if (plistDir == null || String.IsNullOrEmpty(CbDir.Text))
            {
                return;
            }
            FindPngInfo pmes = GetNowPlistMes();
            if (pmes!=null)
            {
                RushShowImage(pmes, showImage1, imgPoint1);
            }
            // effectDir may be empty for this entry; GetNowEffectMes then returns null, and
            // showEffect1 is left as it is.
            FindPngInfo pmes2 = GetNowEffectMes();
            if (pmes2 != null)
            {
                RushShowImage(pmes2, showEffect1, imgPoint1);
            }
        }
        /// <summary>
        /// 点击选择性别ui
        /// </summary>
        private void CbSexChange(object sender, SelectionChangedEventArgs e)
        {
            // Redraws the current frames from the sheets already loaded. The file names that
            // include sex are only rebuilt in item_change.
            if (plistDir==null)
            {
                return;
            }
            FindPngInfo pmes = GetNowPlistMes();
            if (pmes != null)
            {
                RushShowImage(pmes, showImage1,  imgPoint1);
            }
            FindPngInfo pmes2 = GetNowEffectMes();
            if (pmes2 != null)
            {
                RushShowImage(pmes2, showEffect1, imgPoint1);
            }
        }

        /// <summary>
        /// type过滤列表
        /// </summary>
        private void CbTypeChange(object sender, SelectionChangedEventArgs e)
        {
            // selTypeDic serves as the set of stdMode values allowed by the chosen label.
            Dictionary<String, bool> selTypeDic = new Dictionary<string, bool>();
            string str = this.CbType.SelectedValue?.ToString();
            if (str ==null)
            {
                return;
            }
            // The same label as last time means the list already matches, so the table is not read
            // again.
            if (_selStr == str)
            {
                return;
            }
            _selStr = str;
            if (this.nowSelName=="item")
            {
                if (checkDic1.TryGetValue(str, out string selTypeStr))
                {
                    // An empty value reloads the whole table without a filter.
                    if (String.IsNullOrEmpty(selTypeStr))
                    {
                        this.RushItemList(null);
                        return;
                    }
                    // For example, "5|6" becomes the keys 5 and 6, and RushItemList then keeps
                    // rows whose column 2 is either one.
                    string[] typeStr = selTypeStr.Split('|');
                    foreach (String sel in typeStr)
                    {
                        selTypeDic[sel] = true;
                    }
                    this.RushItemList(selTypeDic);
                }
            }
            else if(this.nowSelName == "equip")
            {
                // Equipment labels come from checkDic2 and follow the same rules.
                if (checkDic2.TryGetValue(str, out string selTypeStr))
                {
                    if (String.IsNullOrEmpty(selTypeStr))
                    {
                        this.RushEquipList(null);
                        return;
                    }
                    string[] typeStr = selTypeStr.Split('|');
                    foreach (String sel in typeStr)
                    {
                        selTypeDic[sel] = true;
                    }
                    this.RushEquipList(selTypeDic);
                }
            }
        }

        /// <summary>
        /// 读取plist文件
        /// </summary>
        /// <param name="pngPath"></param>
        /// <returns></returns>
        private Dictionary<String, FindPngInfo> ReadPlistFile(String pngPath)
        {
            Dictionary<String, FindPngInfo> result = new Dictionary<string, FindPngInfo>();
            // The plist sits beside the PNG with the same name, so sfx_0007_0.png reads
            // sfx_0007_0.plist.
            String plistPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pngPath), System.IO.Path.GetFileName(pngPath).Replace(".png", ".plist"));
            if (!File.Exists(plistPath))
            {
                return result;
            }
            try
            {

                // Expects the root's first dict to contain a nested dict whose children alternate
                // between a frame-name key and that frame's dict of properties.
                XDocument xdoc = XDocument.Load(plistPath);
                var array = xdoc.Root.Element("dict");
                var key0 = array.Element("key");
                var dict = array.Element("dict").Elements();
                int index = 0;
                String key = String.Empty;
                foreach (var node in dict)
                {
                    // Relies on strict key and dict pairing: the even children are names and the
                    // odd children are property sets.
                    if (index % 2 == 0)
                    {
                        //index偶数是key
                        key = node.Value;
                    }
                    else
                    {
                        //index基数是一组属性
                        String keyItem = String.Empty;
                        // Properties the plist leaves out stay at these zero or false defaults.
                        Rect rect = new Rect(0, 0, 0, 0);
                        Point offset = new Point(0, 0);
                        Point sourceSize = new Point(0, 0);
                        Boolean rotated = false;
                        foreach (var item in node.Elements())
                        {
                            // keyItem holds the text of the previous child, so each value element
                            // is read according to the key that came just before it.
                            if (keyItem == "frame")
                            {
                                // The frame value "{{2,4},{30,40}}" loses its braces to become
                                // "2,4,30,40", which gives Rect(2,4,30,40). offset and sourceSize
                                // use only the first two numbers.
                                string[] values2 = item.Value.Replace("{", "").Replace("}", "").Split(',');
                                if (int.TryParse(values2[0], out int x) && int.TryParse(values2[1], out int y)
                                    && int.TryParse(values2[2], out int width) && int.TryParse(values2[3], out int height))
                                {
                                    rect = new Rect(x, y, width, height);
                                }
                            }
                            else if (keyItem == "offset")
                            {
                                string[] values2 = item.Value.Replace("{", "").Replace("}", "").Split(',');
                                if (int.TryParse(values2[0], out int x) && int.TryParse(values2[1], out int y))
                                {
                                    offset = new Point(x, y);
                                }
                            }
                            else if (keyItem == "sourceSize")
                            {
                                string[] values2 = item.Value.Replace("{", "").Replace("}", "").Split(',');
                                if (int.TryParse(values2[0], out int x) && int.TryParse(values2[1], out int y))
                                {
                                    sourceSize = new Point(x, y);
                                }
                            }
                            else if (keyItem == "rotated")
                            {
                                // Plist booleans are empty <true/> or <false/> elements, so the
                                // element's name, not its text, carries the value.
                                if (item.Name.LocalName == "true")
                                {
                                    rotated = true;
                                }
                                else
                                {
                                    rotated = false;
                                }
                            }
                            keyItem = item.Value;
                        }
                        // A repeated frame name overwrites the earlier one. Each entry keeps
                        // pngPath so that RushShowImage knows which sheet to crop.
                        result[key] = new FindPngInfo(rect, offset, sourceSize, rotated, pngPath);
                    }
                    index++;
                }
            }
            catch (Exception ex)
            {
                // Any load or parse error returns the frames collected before it, which may be
                // none.
                return result;
            }
          
            
            return result;
        }

        private void RushShowImage(FindPngInfo pmes, System.Windows.Controls.Image ImgShow, Point coffset)
        {
            // Crops one frame out of its sheet and shows it: the frame rect locates the pixels,
            // sourceSize sizes the control, and offset shifts it away from the anchor coffset.
            int x = (int)pmes.frame.X;
            int y = (int)pmes.frame.Y;
            int sourceX = (int)pmes.sourceSize.X;
            int sourceY = (int)pmes.sourceSize.Y;
            int width1;
            int height1;
            // A rotated frame uses its width and height swapped for the crop, and the cropped
            // bitmap is then turned by 270 degrees.
            if (pmes.rotated)
            {
                width1 = (int)pmes.frame.Height;
                height1 = (int)pmes.frame.Width;
            }
            else
            {
                width1 = (int)pmes.frame.Width;
                height1 = (int)pmes.frame.Height;
            }

            // The source is cleared first, so a failed crop leaves the control empty instead of
            // showing the previous frame.
            ImgShow.Source = null;
            System.Drawing.Image image = null;
            System.Drawing.Bitmap bitmap = null;
            System.Drawing.Graphics graphics = null;
            IntPtr hbitmap = IntPtr.Zero;
            try
            {
                // The whole sheet file is loaded again for every frame drawn, including each timer
                // tick.
                image = System.Drawing.Image.FromFile(pmes.pngPath);
                bitmap = new System.Drawing.Bitmap(width1, height1);
                graphics = System.Drawing.Graphics.FromImage(bitmap);
                graphics.DrawImage(image, new System.Drawing.Rectangle(0, 0, width1, height1), new Rectangle(x, y, width1, height1), GraphicsUnit.Pixel);
                if (pmes.rotated)
                {
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
                // CreateBitmapSourceFromHBitmap copies the pixels, so the GDI handle made here is
                // freed with DeleteObject once drawing ends.
                hbitmap = bitmap.GetHbitmap();
                System.Windows.Media.ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                ImgShow.Source = imageSource;
                // The control is sized to sourceSize, the frame's full untrimmed size, not to the
                // cropped bitmap.
                ImgShow.Width = sourceX;
                ImgShow.Height = sourceY;
                // Offset X is added and offset Y is subtracted, so a positive Y moves the frame
                // up. Anchor (148,190) with offset (3,-5) gives margin (151,195).
                ImgShow.Margin = new Thickness(coffset.X + pmes.offset.X, coffset.Y - pmes.offset.Y, 0, 0);

            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Releases the GDI+ objects and the native bitmap handle even when drawing fails.
                // Errors are otherwise swallowed, and the control stays empty.
                graphics?.Dispose();
                bitmap?.Dispose();
                image?.Dispose();
                if (hbitmap != IntPtr.Zero)
                {
                    DeleteObject(hbitmap);
                }
            }
        }

        /// <summary>
        /// ui文本发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FindTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit to the search text makes the next search start again from the top of the
            // list.
            nowSelIndex = -1;
        }

        private Boolean IsNgLook(String stdMode)
        {
            // stdMode 10, 11, 5, 48 and 16 return true. item_change then shows a player_show
            // picture and leaves showImage2 empty.
            if (stdMode == "10"|| stdMode== "11"|| stdMode == "5" || stdMode == "48" || stdMode == "16")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 法效
        /// </summary>
        private void Cb1Click(object sender, RoutedEventArgs e)
        {
            // Only visibility changes; the effect's timer keeps cycling frames while the effect is
            // hidden.
            this.showImageEffect2.Visibility= this.cb1.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// 攻光
        /// </summary>
        private void Cb2Click(object sender, RoutedEventArgs e)
        {
            // Shows or hides the guangzhu effect; its timer keeps running either way.
            this.showImageEffect4.Visibility = this.cb2.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
            
        }
        /// <summary>
        /// 动画
        /// </summary>
        private void Cb3Click(object sender, RoutedEventArgs e)
        {

            // Shows or hides the extra animation drawn from effectDir.
            this.showEffect1.Visibility = this.cb3.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
        }
    }


}
