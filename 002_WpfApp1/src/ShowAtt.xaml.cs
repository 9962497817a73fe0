/*
 * Shows a multi-line text one line per page and renders the selected line's attributes as rows of
 * label pairs. The constructor snapshots the GridAtt template as XAML text and fills two lookup
 * tables. Page navigation (the page box, PreMDL and PreMDR) writes the chosen line into RTBoutput,
 * and TeTextChanged re-parses that text through GetAttList. GetAttList filters entries by the
 * checked job button, merges paired min/max keys into ranges and sorts by numeric key. Each
 * resulting row is a fresh clone of the template, stacked 25 units below the previous one.
 */
using NPOI.SS.Formula.Functions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;

namespace WpfApp1
{
    /// <summary>
    /// ShowAtt.xaml 的交互逻辑
    /// </summary>
    public partial class ShowAtt : Window
    {
        private const string FolderName = "ShowAtt";
        /// <summary>
        /// Number of pages, one per line. While it is 0, TbPageTextChanged ignores input.
        /// </summary>
        private int maxCount;
        private List<string> strArrList;
        /// <summary>
        /// XAML text of the row template. It is parsed anew for each displayed row because a WPF
        /// element can have only one parent.
        /// </summary>
        private string xamlGridAtt;
        /// <summary>
        /// Maps numeric attribute keys to display names.
        /// </summary>
        private Dictionary<string, string> attTypeDic;
        /// <summary>
        /// Maps the low key of each min/max pair to the name of the combined range.
        /// </summary>
        private Dictionary<string, string> fattTypeDic;
        /// <summary>
        /// Current page, 1-based.
        /// </summary>
        private int selPages = 1;
        public ShowAtt(string inStr)
        {
            InitializeComponent();
            // The template is serialized before anything modifies it, so every clone starts from
            // its designer state.
            xamlGridAtt = XamlWriter.Save(GridAtt);
            InitAttTypeDic();
            RushStrArrList(inStr);
        }
        /// <summary>
        /// Splits on CRLF only, and each line becomes a page. Split always yields at least one
        /// element, so an empty string gives one empty page and maxCount is at least 1.
        /// </summary>
        private void RushStrArrList(string inStr)
        {
            strArrList = new List<string>();
            foreach (string str in inStr.Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                strArrList.Add(str);
            }
            maxCount = strArrList.Count;
            if (maxCount > 0)
            {
                // Setting the page box fires TbPageTextChanged, which displays the page.
                TbPage.Text = selPages.ToString();
            }
        }
        private void AddToolTip()
        {

        }
        /// <summary>
        /// Covers keys 1 to 105 with gaps, plus 200 to 249 as numbered custom entries. Keys missing
        /// from the table show an empty name.
        /// </summary>
        private void InitAttTypeDic()
        {
            attTypeDic = new Dictionary<string, string>();
            attTypeDic["1"] = "生命值";
            attTypeDic["2"] = "魔法值";
            attTypeDic["3"] = "攻击下限";
            attTypeDic["4"] = "攻击上限";
            attTypeDic["5"] = "魔法下限";
            attTypeDic["6"] = "魔法上限";
            attTypeDic["7"] = "道术下限";
            attTypeDic["8"] = "道术上限";
            attTypeDic["9"] = "防御下限";
            attTypeDic["10"] = "防御上限";
            attTypeDic["11"] = "魔防下限";
            attTypeDic["12"] = "魔防上限";
            attTypeDic["13"] = "准确";
            attTypeDic["14"] = "敏捷";
            attTypeDic["15"] = "魔法躲避";
            attTypeDic["16"] = "毒物躲避";
            attTypeDic["17"] = "中毒恢复";
            attTypeDic["18"] = "体力恢复";
            attTypeDic["19"] = "魔法恢复";
            attTypeDic["20"] = "攻击速度";
            attTypeDic["21"] = "暴击几率增加";
            attTypeDic["22"] = "暴击伤害增加";
            attTypeDic["23"] = "韧性";
            attTypeDic["24"] = "暴击抵抗";
            attTypeDic["25"] = "增加攻击伤害";
            attTypeDic["26"] = "物理伤害减少";
            attTypeDic["27"] = "魔法伤害减少";
            attTypeDic["28"] = "忽视目标防御";
            attTypeDic["29"] = "所有伤害反弹";
            attTypeDic["30"] = "人物体力增加";
            attTypeDic["31"] = "人物魔力增加";
            attTypeDic["32"] = "增加目标爆率";
            attTypeDic["33"] = "爆率降低";
            attTypeDic["34"] = "吸血";
            attTypeDic["35"] = "攻魔道伤";
            attTypeDic["36"] = "防御加成";
            attTypeDic["37"] = "魔防加成";
            attTypeDic["38"] = "神圣";
            attTypeDic["39"] = "幸运";
            attTypeDic["40"] = "无效属性40";
            attTypeDic["41"] = "无效属性41";
            attTypeDic["42"] = "怒气恢复增加";
            attTypeDic["43"] = "合击威力增加";
            attTypeDic["44"] = "怪物暴率";
            attTypeDic["45"] = "防止麻痹";
            attTypeDic["46"] = "防止护身";
            attTypeDic["47"] = "防止复活";
            attTypeDic["48"] = "防止全毒";
            attTypeDic["49"] = "防止诱惑";
            attTypeDic["50"] = "防止火墙";
            attTypeDic["51"] = "防止冰冻";
            attTypeDic["52"] = "防止蛛网";
            attTypeDic["54"] = "对战增伤";
            attTypeDic["55"] = "受战减伤";
            attTypeDic["56"] = "对法增伤";
            attTypeDic["57"] = "受法减伤";
            attTypeDic["58"] = "对道增伤";
            attTypeDic["59"] = "受道减伤";
            attTypeDic["60"] = "生命加成";
            attTypeDic["61"] = "生命恢复";
            attTypeDic["62"] = "魔法恢复";
            attTypeDic["63"] = "格挡概率";
            attTypeDic["64"] = "格挡伤害";
            attTypeDic["65"] = "掉落概率";
            attTypeDic["66"] = "经验倍率";
            attTypeDic["67"] = "基础倍攻";
            attTypeDic["68"] = "对人伤害";
            attTypeDic["69"] = "冰冻概率";
            attTypeDic["70"] = "蛛网概率";
            attTypeDic["71"] = "生命恢复";
            attTypeDic["72"] = "对怪暴击率";
            attTypeDic["73"] = "攻击加成";
            attTypeDic["74"] = "对怪伤害";
            attTypeDic["75"] = "对怪增伤";
            attTypeDic["76"] = "PK增伤";
            attTypeDic["77"] = "PK减伤";
            attTypeDic["78"] = "穿透";
            attTypeDic["79"] = "神圣一击";
            attTypeDic["80"] = "神圣伤害";
            attTypeDic["81"] = "对怪吸血";
            attTypeDic["82"] = "受怪减伤";
            attTypeDic["83"] = "药品恢复加成";
            attTypeDic["84"] = "吸血抵抗";
            attTypeDic["85"] = "破防抵抗";
            attTypeDic["86"] = "烈火减免";
            attTypeDic["87"] = "刺杀减免";
            attTypeDic["88"] = "攻杀减免";
            attTypeDic["89"] = "HP加成";
            attTypeDic["90"] = "神圣抵抗";
            attTypeDic["91"] = "每秒回蓝";
            attTypeDic["100"] = "内力值";
            attTypeDic["101"] = "内功伤害增加";
            attTypeDic["102"] = "内功伤害减少";
            attTypeDic["103"] = "合击伤害减少";
            attTypeDic["104"] = "内力恢复速度";
            attTypeDic["105"] = "斗转星移值";

            for (int i = 200; i < 250; i++)
            {
                attTypeDic[i.ToString()] = "自定义" + i.ToString();
            }

            attTypeDic["3"] = "攻击下限";
            attTypeDic["4"] = "攻击上限";
            attTypeDic["5"] = "魔法下限";
            attTypeDic["6"] = "魔法上限";
            attTypeDic["7"] = "道术下限";
            attTypeDic["8"] = "道术上限";
            attTypeDic["9"] = "防御下限";
            attTypeDic["10"] = "防御上限";
            attTypeDic["11"] = "魔防下限";
            attTypeDic["12"] = "魔防上限";

            // Only the odd keys 3 to 11 appear here. Each names the range that GetAttList builds
            // from that key and the next one.
            fattTypeDic = new Dictionary<string, string>();
            fattTypeDic["3"] = "攻击";
            fattTypeDic["5"] = "魔法";
            fattTypeDic["7"] = "道术";
            fattTypeDic["9"] = "防御";
            fattTypeDic["11"] = "魔防";

        }
        private void TbPageTextChanged(object sender, TextChangedEventArgs e)
        {
            if (maxCount == 0)
            {
                return;
            }
            if (int.TryParse(TbPage.Text, out int iout))
            {
                if (iout < 1)
                {
                    TbPage.Text = "1";
                    return;
                }
                if (iout > maxCount)
                {
                    TbPage.Text = maxCount.ToString();
                    return;
                }
                selPages = iout;
                if (selPages > strArrList.Count)
                {
                    return;
                }
                Paragraph paragraph = new Paragraph();
                paragraph.Inlines.Add(new Run(strArrList[selPages - 1]));
                // The document is replaced by one paragraph holding only the chosen line.
                RTBoutput.Document.Blocks.Clear();
                RTBoutput.Document.Blocks.Add(paragraph);
            }
        }

        /// <summary>
        /// Steps to the previous page, stopping at 1. The page box's change handler does the
        /// redraw.
        /// </summary>
        private void PreMDL(object sender, MouseButtonEventArgs e)
        {
            if (selPages <= 1)
            {
                return;
            }
            --selPages;
            TbPage.Text = selPages.ToString();
        }

        /// <summary>
        /// Steps to the next page, stopping at maxCount.
        /// </summary>
        private void PreMDR(object sender, MouseButtonEventArgs e)
        {
            if (selPages >= maxCount)
            {
                return;
            }
            ++selPages;
            TbPage.Text = selPages.ToString();
        }
        /// <summary>
        /// Rebuilds every row. Each clone's first child is a Viewbox wrapping the name label and
        /// its second child is the value label. Row i sits i*25 from the top, so 4 attributes give
        /// a 100-high panel.
        /// </summary>
        private void TeTextChanged(object sender, TextChangedEventArgs e)
        {
            GridPrent.Children.Clear();

            List<AttInfo> attList = GetAttList();
            int i = 0;
            foreach (AttInfo attInfo in attList)
            {
                Grid grid = XamlReader.Parse(xamlGridAtt) as Grid;
                grid.Margin = new Thickness(0, i * 25, 0, 0);
                grid.Tag = i;
                grid.Visibility = Visibility.Visible;
                GridPrent.Children.Add(grid);
                ((grid.Children[0] as Viewbox).Child as Label).Content = attInfo.attName;
                (grid.Children[1] as Label).Content = attInfo.attNum;
                i++;
            }
            GridPrent.Height = i * 25;
        }

        /// <summary>
        /// maxCount is zeroed and the box set to "0" so the handler ignores this interim text.
        /// Writing selPages afterwards is then always a real text change, so the current page is
        /// redrawn from the new lines, clamped if there are now fewer.
        /// </summary>
        public void RushTextList(string inStr)
        {
            maxCount = 0;
            TbPage.Text = "0";
            RushStrArrList(inStr);
            TbPage.Text = selPages.ToString();
        }

        private void RbJobChecked(object sender, RoutedEventArgs e)
        {
            // Skips the refresh while GridPrent is still null, as during window construction.
            if (GridPrent == null)
            {
                return;
            }
            TeTextChanged(null, null);
        }


        /// <summary>
        /// Maps the checked radio button to the job code that is compared with the first field of
        /// entries having three or more fields. With no button checked the result is "3".
        /// </summary>
        private string GetJob()
        {
            string job = "3";
            if (rbJob1.IsChecked == true)
            {
                job = "3";
            }
            else if (rbJob2.IsChecked == true)
            {
                job = "0";
            }
            else if (rbJob3.IsChecked == true)
            {
                job = "1";
            }
            else if (rbJob4.IsChecked == true)
            {
                job = "2";
            }
            return job;
        }
        /// <summary>
        /// Parses entries separated by '|' whose fields are separated by '#'. An entry with two
        /// fields is key#value and applies to every job. With three or more fields the first is the
        /// job, and the last two are the key and value. Keys 3 to 12 are collected into jobAttDic;
        /// all other keys become rows directly, so a repeated key outside that range gives repeated
        /// rows.
        /// </summary>
        private List<AttInfo> GetAttList()
        {

            List<AttInfo> attList = new List<AttInfo>();
            TextRange textRange = new TextRange(RTBoutput.Document.ContentStart, RTBoutput.Document.ContentEnd);
            string strText = textRange.Text.TrimEnd('\r', '\n');
            // Text without any '#' yields no rows.
            if (!strText.Contains("#"))
            {
                return attList;
            }
            string job = GetJob();
            // Keys 3 to 12 start at "0", so a pair is shown only if either side was given a
            // non-"0" value. A later duplicate overwrites an earlier one.
            Dictionary<string, string> jobAttDic = new Dictionary<string, string>();
            for (int i = 3; i <= 12; i++)
            {
                jobAttDic[i.ToString()] = "0";
            }

            foreach (string str in strText.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] info = str.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                if (info.Length < 2)
                {
                    continue;
                }
                if (info.Length >= 3 && info[0] != job)
                {
                    continue;
                }
                string key = info[info.Length - 2];
                string value = info[info.Length - 1];

                if (jobAttDic.TryGetValue(key, out string temp))
                {
                    jobAttDic[key] = value;
                }
                else
                {
                    string attName = "";
                    if (attTypeDic.TryGetValue(key, out string att))
                    {
                        attName = att;
                    }
                    attList.Add(new AttInfo(attName, value, key));
                }
            }

            // Example with job "0": "3#1#100|0#3#5|0#4#9" skips the first entry and stores 5 and 9
            // for keys 3 and 4. This loop then adds one row named from fattTypeDic["3"] with the
            // value "5-9".
            for (int i = 3; i <= 12; i += 2)
            {
                string minStr = i.ToString();
                string minNum = jobAttDic[minStr];
                string maxNum = jobAttDic[(i + 1).ToString()];
                if (minNum != "0" || maxNum != "0")
                {
                    if (fattTypeDic.TryGetValue(minStr, out string attName))
                    {
                        attList.Add(new AttInfo(attName, minNum + "-" + maxNum, minStr));
                    }
                }
            }
            // Sorting by numeric key places each range row at its low key among the other rows.
            attList.Sort(Compare);
            return attList;
        }

        private int Compare(AttInfo x, AttInfo y)
        {
            return x.index.CompareTo(y.index);
        }
    }
    /// <summary>
    /// One displayed row. index is the numeric key used for sorting, and it stays 0 when the key is
    /// not an integer.
    /// </summary>
    public class AttInfo
    {
        public string attName;
        public string attNum;
        public int index;
        public AttInfo(string _attName, string _attNum, string _index)
        {
            // The colon is added here, so a key missing from attTypeDic still shows as ":".
            attName = _attName + ":";
            attNum = _attNum;
            if (int.TryParse(_index, out int iOut))
            {
                index = iOut;
            }
        }
    }
}
