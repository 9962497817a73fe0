/*
 * Lets a user edit coloured description text stored in spreadsheet rows, both as plain text and as
 * a coloured preview. OpenXls fills OffsetList from a chosen table, and item_change puts the
 * selected row's description into RTBoutput. ReadOutPutClick then splits that description into
 * FontMes fragments in three layer lists and shows the active layer as plain lines in textEditor.
 * Edits to textEditor are mapped back onto fragments by SaveShowFontList, colour pickers recolour
 * a selection or whole lines, and GetShowFontStr rebuilds the tagged text that SaveRemark writes
 * back to the cell. showFontList always refers to the list of the layer in layerIndex, so changes
 * made through it change that layer.
 */
using Microsoft.Win32;
using NPOI.SS.Formula.Functions;
using NPOI.SS.Formula.PTG;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WpfApp1.tools;
using ColorConverter = System.Windows.Media.ColorConverter;
using Match = System.Text.RegularExpressions.Match;

namespace WpfApp1
{
    /// <summary>
    /// Interaction logic for ShiftText.xaml
    /// </summary>
    public partial class ShiftText : Window
    {
        /// <summary>
        /// Key passed to Util when saving and restoring the folder path shown in textBox1.
        /// </summary>
        private const string FolderName = "ShiftText";
        /// <summary>
        /// Active layer key, "0", "1" or "2"; it decides which of lsFontList0/1/2 showFontList
        /// refers to and which layer new fragments get.
        /// </summary>
        private string layerIndex = "0";
        /// <summary>
        /// Set by OpenXls and used by SaveRemark to write the edited cell back; null until a table
        /// has been opened.
        /// </summary>
        private NPOIHelper excelHelper;
        /// <summary>
        /// Picker opened by TextColorMouseDown, whose choice recolours the selected text.
        /// </summary>
        private Window colorView;
        /// <summary>
        /// Picker opened by ColorMouseDown, whose choice sets a colour for a whole line; at most
        /// one of the two pickers is open at a time.
        /// </summary>
        private Window colorView2;
        /// <summary>
        /// Handed to each ShiftColor window so that a picked colour index reaches CallColor.
        /// </summary>
        public useColorDel useColorFunc;
        /// <summary>
        /// Colour index to colour string in HTML notation, as read by GetUseColor; index 0 is the
        /// fallback.
        /// </summary>
        private Dictionary<int, string> colorDic;
        /// <summary>
        /// One-based line number, as listed in TypeQg, to colour index; SetAllColor applies it to
        /// the fragments of row number minus one.
        /// </summary>
        private Dictionary<int, int> nowColorDic;
        /// <summary>
        /// Shares its object with one of the three layer lists, so clearing, inserting or editing
        /// through it changes that layer.
        /// </summary>
        private List<FontMes> showFontList = new List<FontMes>();
        /// <summary>
        /// Fragments of the segments whose layer key is "0", in row order; rows are numbered from 0
        /// within each layer.
        /// </summary>
        private List<FontMes> lsFontList0 = new List<FontMes>();
        private List<FontMes> lsFontList1 = new List<FontMes>();
        private List<FontMes> lsFontList2 = new List<FontMes>();
        /// <summary>
        /// Segments with no tags; GetShowFontStr puts them back in front of the rebuilt text
        /// unchanged.
        /// </summary>
        private List<string> otherStrList = new List<string>();
        /// <summary>
        /// Colour index given to new text, untagged lines and cutting lines.
        /// </summary>
        private string defColor = "255";
        private string showHeadStr;
        /// <summary>
        /// Every data row of the open table; TextSearch builds filtered collections from it holding
        /// the same item objects.
        /// </summary>
        private ObservableCollection<OffsetListInfo> filelist;

        public ShiftText()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
            // Restores the folder path that TextBoxChange saved under the same key.
            textBox1.Text = Util.GetFolderPath(FolderName, "input");

            //使用ICSharpCode.AvalonEdit.Search.SearchPanel.Install进行文本查找
            ICSharpCode.AvalonEdit.Search.SearchPanel.Install(textEditor.TextArea);

            useColorFunc = new useColorDel(CallColor);
            colorDic = Util.GetColortType();
            // Fills TypeQg with 35 entries; entry index i stands for line i + 1, which is the key
            // used in nowColorDic.
            for (int i = 1; i <= 35; i++)
            {
                TypeQg.Items.Add(string.Format("第{0}行颜色", i));
            }
            // Assigned after TypeQg is filled, which is why QgSelChange checks it for null.
            nowColorDic = new Dictionary<int, int>();
        }

        //窗体关闭 返回主页面
        private void back_event(object sender, RoutedEventArgs e)
        {
            // The main window is a new instance each time, and this window is only hidden, not
            // closed.
            Window mainView = new MainWindow();
            mainView.Show();
            this.Hide();
        }
        private void Windows_close(object sender, CancelEventArgs e)
        {
            Window mainView = new MainWindow();
            // Centres the new main window over this one before showing it.
            mainView.Left = this.Left + (this.Width - mainView.Width) / 2;
            mainView.Top = this.Top + (this.Height - mainView.Height) / 2;
            mainView.Show();
        }
   
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = folderBrowserDialog1.SelectedPath;
            }
        }
     
        
        private void TextBoxChange(object sender, TextChangedEventArgs e)
        {
            // Saves the path on every change, including the one made by BtnOpenFileClicked, so the
            // next construction restores it.
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }

        private void SaveRemark(object sender, RoutedEventArgs e)
        {
            // Saving needs both an open table and a selected row, since the row and column to
            // write come from the selected item.
            if (excelHelper == null)
            {
                MessageBox.Show("未打开表格", "错误");
                return;
            }
            if (OffsetList.SelectedIndex < 0 || OffsetList.SelectedIndex > OffsetList.Items.Count - 1)
            {
                MessageBox.Show("未选择备注", "错误");
                return;
            }
            // The list may show a filtered collection, but its items are the same objects as in
            // filelist, so updating FileDesc here updates both.
            var item = OffsetList.Items[OffsetList.SelectedIndex] as OffsetListInfo;
            TextRange textRange = new TextRange(RTBoutput.Document.ContentStart, RTBoutput.Document.ContentEnd);
            // The cell gets the text from RTBoutput after Util.GetReadRemarkStr has reworked it,
            // not the raw document text.
            string remarkStr = Util.GetReadRemarkStr(textRange.Text);
            item.FileDesc = remarkStr;
            excelHelper.setCellValue(item.FileIndex, item.DescIndex, remarkStr);
            // setCellValue only changes the workbook in memory; WriteXml is what writes the file.
            excelHelper.WriteXml();
            MessageBox.Show("保存成功", "结果");
        }

        private void ReadOutPutClick(object sender, RoutedEventArgs e)
        {
            // All layer lists are replaced with new ones, so older references to them no longer
            // see the parsed text.
            showHeadStr = string.Empty;
            lsFontList0 = new List<FontMes>();
            lsFontList1 = new List<FontMes>();
            lsFontList2 = new List<FontMes>();
            otherStrList = new List<string>();
            // typeColorDic routes a segment to its layer's list by key, and typeRowDic holds the
            // next row number for each layer.
            Dictionary<string, List<FontMes>> typeColorDic = new Dictionary<string, List<FontMes>>();
            Dictionary<string, int> typeRowDic = new Dictionary<string, int>();
            typeRowDic.Add("0", 0);
            typeRowDic.Add("1", 0);
            typeRowDic.Add("2", 0);
            typeColorDic.Add("0", lsFontList0);
            typeColorDic.Add("1", lsFontList1);
            typeColorDic.Add("2", lsFontList2);

            TextRange textRange = new TextRange(RTBoutput.Document.ContentStart, RTBoutput.Document.ContentEnd);
            // An empty description, or one without an entry marker, clears the editor and leaves
            // all three layers empty.
            if (string.IsNullOrWhiteSpace(textRange.Text) || !textRange.Text.Contains("<ID="))
            {
                textEditor.Text = "";
                return;
            }
            // Line breaks are removed before splitting, so each "<ID=" segment is one entry, and
            // any text before the first marker is a segment too.
            var strArr = textRange.Text.Replace("\r\n", "").Split(new string[] { "<ID=" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var str in strArr)
            {
                // The layer key is the part after the last "&" with ">" removed; a segment ending
                // "&1>" goes to layer "1". Keys other than "0", "1" and "2" fail TryGetValue below
                // and their fragments are dropped.
                var infoArr = str.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                var type = infoArr[infoArr.Length - 1];
                type = type.Replace(">", "");
                var remark = infoArr[0];
                // A segment whose first part has "|-#" stands for a separator: when the part after
                // the first "|" starts with "-#", one dash line is added as its own row. The
                // segment is skipped whether or not the line was added.
                if (remark.Contains("|-#"))
                {
                    var remarkArr = remark.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (remarkArr.Length > 1 && remarkArr[1].Substring(0, 2) == "-#" && typeColorDic.TryGetValue(type, out List<FontMes> lsFontList))
                    {
                        FontMes font = new FontMes(typeRowDic[type], "——————————————", defColor, type, true);
                        lsFontList.Add(font);
                        typeRowDic[type]++;
                    }
                    continue;
                }
                int count = 1;
                // Every "<...>" tag in the segment is one fragment candidate; a segment without
                // any tag is kept as it is in otherStrList.
                MatchCollection match = Regex.Matches(str, "<[^<>]+>");
                if (match.Count == 0)
                {
                    otherStrList.Add(str);
                    continue;
                }
                foreach (Match m in match)
                {
                    if (m.Groups.Count > 0)
                    {
                        // Splitting "<AB/FCOLOR=250>" on "/FCOLOR=" gives "<AB" and "250>", so the
                        // text is "AB" and the colour "250"; tags without "/FCOLOR=" are ignored.
                        string[] arr = m.Groups[0].Value.Split(new string[] { "/FCOLOR=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (arr.Length >= 2)
                        {
                            bool feed = false;
                            string beforeStr = arr[0];
                            string colorStr = arr[1];
                            beforeStr = beforeStr.Replace("<", "");
                            colorStr = colorStr.Replace(">", "");
                            // count only increases for colour tags, and the fragment whose count
                            // equals the number of matched tags ends the row. With two coloured
                            // tags, the second one gets feed and the layer's row number advances
                            // by one.
                            if (count == match.Count)
                            {
                                feed = true;
                            }
                            if (typeColorDic.TryGetValue(type, out List<FontMes> lsFontList))
                            {
                                FontMes font = new FontMes(typeRowDic[type], beforeStr, colorStr, type, feed);
                                lsFontList.Add(font);
                                if (feed)
                                {
                                    typeRowDic[type]++;
                                }
                            }
                            count++;
                        }
                    }
                }               
            }
            // Only the active layer is shown in the editor; the other layers are kept for
            // GetShowFontStr.
            if (layerIndex == "0")
            {
                showFontList = lsFontList0;
            }
            else if (layerIndex == "1")
            {
                showFontList = lsFontList1;
            }
            else if (layerIndex == "2")
            {
                showFontList = lsFontList2;
            }
            textEditor.Text = GetShowCommonStr(showFontList);
            InitCbState();
        }
        /// <summary>
        /// Rebuilds the active layer from the edited plain text, keeping each fragment's colour
        /// where its text still matches the old fragment on the same row. Lines are matched to old
        /// rows through newRowOffset, which follows lines that were inserted or removed.
        /// </summary>
        private void SaveShowFontList(string text)
        {
            List<FontMes> newShoeFontList = new List<FontMes>();
            // Groups the old fragments by row, in list order, so a row's fragments can be matched
            // left to right.
            Dictionary<int, List<FontMes>> rowFontList = new Dictionary<int, List<FontMes>>();
            foreach (var f in showFontList)
            {
                if (rowFontList.TryGetValue(f.Row, out List<FontMes> lsFontList))
                {
                    lsFontList.Add(f);
                }
                else
                {
                    List<FontMes> rowfik = new List<FontMes>();
                    rowfik.Add(f);
                    rowFontList.Add(f.Row, rowfik);
                }
            }
            // Empty lines are dropped by the split, so blank lines in the editor do not become
            // rows.
            string[] strList = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            int newRowOffset = 0;
            for (int strIndex = 0; strIndex < strList.Length; strIndex++)
            {
                string str = strList[strIndex];
                str = str.Replace("\r", "");
                bool feed = true;
                // Only the last line of a text without a trailing line break gets feed false. For
                // "AB\r\nCD" the last two characters are "C" and "D", so "CD" does not end a row,
                // while "AB\r\n" ends in a line break and every line keeps feed.
                if (text.Length > 1 && text[text.Length - 2] != '\r' && text[text.Length - 1] != '\n' && strIndex == strList.Length - 1)
                {
                    feed = false;
                }
                if (showFontList.Count > 0)
                {
                    // New line strIndex is compared with old row strIndex - newRowOffset.
                    if (rowFontList.TryGetValue(strIndex - newRowOffset, out List<FontMes> lsFontList))
                    {
                        // A row with one fragment keeps its colour whether or not the text
                        // changed; only changed text moves to the active layer.
                        if (lsFontList.Count == 1)
                        {
                            var font = lsFontList[0];
                            if (font.Str == str)
                            {
                                newShoeFontList.Add(new FontMes(strIndex, str, font.Color.ToString(),font.Layer, feed));
                            }
                            else
                            {
                                newShoeFontList.Add(new FontMes(strIndex, str, font.Color.ToString(), layerIndex, feed));
                                // If the next new line equals this old row's text, a line was
                                // inserted before it. With old rows "A" and "B" and new lines "X",
                                // "A", "B", "X" takes the colour of "A", the offset becomes 1, and
                                // "A" and "B" then meet their own old rows.
                                if (strList.Length > strIndex + 1)
                                {
                                    string nextStr = strList[strIndex + 1];
                                    nextStr = nextStr.Replace("\r", "");
                                    if (font.Str == nextStr)
                                    {
                                        newRowOffset++;
                                    }
                                }
                                // If the old row after this one starts with this line, a row was
                                // removed. With old rows "A", "B", "C" and new lines "B", "C", the
                                // offset becomes -1, so "C" is compared with old row 2.
                                if (rowFontList.TryGetValue(strIndex + 1, out List<FontMes> lslfFontList) && lslfFontList[0].Str == str)
                                {
                                    newRowOffset--;
                                }
                            }
                        }
                        else
                        {
                            // strIndexOffset is the number of characters of the line already taken
                            // by matched fragments.
                            int strIndexOffset = 0;
                            for (int j = 0; j < lsFontList.Count; j++)
                            {
                                FontMes font = lsFontList[j];
                                string curStr = string.Empty;
                                // A line too short for the fragment leaves curStr empty, which
                                // counts as a mismatch.
                                if (str.Length >= strIndexOffset + font.Str.Length)
                                {
                                    curStr = str.Substring(strIndexOffset, font.Str.Length);
                                }
                                if (curStr == font.Str)
                                {
                                    bool endFlag = false;
                                    strIndexOffset += font.Str.Length;
                                    // endFlag is only provisional; the lines after the loop set
                                    // the feed of the row's last fragment from the line's own
                                    // feed.
                                    if (j == lsFontList.Count - 1 && strIndexOffset >= str.Length)
                                    {
                                        endFlag = true;
                                    }
                                    newShoeFontList.Add(new FontMes(strIndex, font.Str, font.Color.ToString(), font.Layer, endFlag));
                                }
                                else
                                {
                                    // The line differs from the fragment at this offset, so the
                                    // remaining fragments are matched against the end of the line
                                    // instead. endIndex counts the unchanged characters at the
                                    // right that lie after the matched left part, and whatever
                                    // lies between becomes one fragment in
                                    // this fragment's colour. Example: with fragments "AB", "CD",
                                    // "EF" and the line "ABXXEF", "AB" matches, "XX" differs from
                                    // "CD" and "EF" matches the end. So "XX" takes the colour of
                                    // "CD", and "EF" is kept as it was.
                                    int endIndex = 0;
                                    for (int k = lsFontList.Count - 1; k > j; k--)
                                    {
                                        string substr = lsFontList[k].Str;
                                        if (str.Length - substr.Length - endIndex >= strIndexOffset &&
                                            str.Substring(str.Length - substr.Length - endIndex, substr.Length) == substr)
                                        {
                                            endIndex += substr.Length;
                                            continue;
                                        }
                                        break;
                                    }
                                    // After the mismatch the offset jumps to where the matched
                                    // right part starts, so the following fragments match there.
                                    // In the "ABXXEF" example the offset goes from 2 to 4 and "EF"
                                    // then matches at 4.
                                    var editStr = str.Substring(strIndexOffset, str.Length - strIndexOffset - endIndex);
                                    newShoeFontList.Add(new FontMes(strIndex, editStr, font.Color.ToString(), font.Layer, false));
                                    strIndexOffset = str.Length - endIndex;
                                }
                            }
                            // Text left over after every fragment, such as characters typed at the
                            // end of a line, becomes a new fragment in the default colour on the
                            // active layer.
                            if (strIndexOffset < str.Length)
                            {
                                var editStr = str.Substring(strIndexOffset, str.Length - strIndexOffset);
                                newShoeFontList.Add(new FontMes(strIndex, editStr, defColor, layerIndex, feed));
                            }
                            else if(newShoeFontList.Count > 0)
                            {
                                newShoeFontList[newShoeFontList.Count - 1].Feed = feed;
                            }
                        }
                    }
                    else
                    {
                        newShoeFontList.Add(new FontMes(strIndex, str, defColor, layerIndex, feed));
                    }
                }
                else
                {
                    newShoeFontList.Add(new FontMes(strIndex, str, defColor, layerIndex, feed));
                }
            }
            // The rebuilt list replaces the active layer's list, and showFontList is pointed at it
            // again before merging.
            if (layerIndex == "0")
            {
                lsFontList0 = newShoeFontList;
                showFontList = lsFontList0;
            }
            else if (layerIndex == "1")
            {
                lsFontList1 = newShoeFontList;
                showFontList = lsFontList1;
            }
            else if (layerIndex == "2")
            {
                lsFontList2 = newShoeFontList;
                showFontList = lsFontList2;
            }
            MergeList();
        }
        /// <summary>
        /// Sorted by row, keeping the order within a row, so each line's fragments sit together
        /// for the two passes below.
        /// </summary>
        private void MergeList()
        {
            var byRow = showFontList.OrderBy(a => a.Row).ToList();
            // Clearing and refilling keeps the same list object, so the layer list that
            // showFontList shares also gets the new order.
            showFontList.Clear();
            showFontList.AddRange(byRow);
            for (int i = 0; i < showFontList.Count; i++)
            {
                // Empty fragments that do not end a row carry nothing and are removed.
                if (showFontList[i].Feed == false)
                {
                    if (string.IsNullOrEmpty(showFontList[i].Str))
                    {
                        showFontList.RemoveAt(i);
                        i--;
                    }
                    continue;
                }
                // An empty fragment that ends a row after a fragment that does not hands its row
                // end to that fragment and is removed. So "AB" without feed followed by an empty
                // fragment with feed becomes "AB" with feed.
                if (i > 0 && showFontList[i-1].Feed == false && string.IsNullOrEmpty(showFontList[i].Str))
                {
                    showFontList[i-1].Feed = showFontList[i].Feed;
                    if (string.IsNullOrEmpty(showFontList[i].Str))
                    {
                        showFontList.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Next fragments on the same row with the same colour and layer are joined, and i
            // steps back so the joined fragment is compared with the next one. "AB" and "CD" both
            // in colour 250, the second ending the row, become "ABCD" ending the row.
            for (int i = 1; i < showFontList.Count; i++)
            {
                if (showFontList[i-1].Feed == false && showFontList[i].Color == showFontList[i - 1].Color && showFontList[i].Layer == showFontList[i - 1].Layer)
                {
                    showFontList[i - 1].Str = showFontList[i - 1].Str + showFontList[i].Str;
                    if (showFontList[i].Feed == true)
                    {
                        showFontList[i - 1].Feed = true;
                    }
                    showFontList.RemoveAt(i);
                    i--;
                }
            }
        }
        private string GetShowFontStr()
        {
            // Writes each fragment as "<text/FCOLOR=colour#layer>", followed by a backslash when
            // the fragment ends a row.
            string GetLayerStr(List<FontMes> cList,int layer)
            {
                string str = string.Empty;
                for (int j = 0; j < cList.Count; j++)
                {
                    var face = cList[j];
                    str = str + string.Format("<{0}/FCOLOR={1}#{2}", face.Str, face.Color, layer);
                    if (face.Feed == true)
                    {
                        str = str + ">\\";
                    }
                    else
                    {
                        str = str + ">";
                    }
                }
                return str;
            }
            string showStr = showHeadStr;
            // Layers are written in the order 1, 0, 2, the same order as the three layer check
            // boxes.
            showStr = showStr + GetLayerStr(lsFontList1, 1);
            showStr = showStr + GetLayerStr(lsFontList0, 0);
            showStr = showStr + GetLayerStr(lsFontList2, 2);
            showStr = Util.GetNewRemark(showStr,0);
            // Puts each entry on its own line and removes the line break this adds in front of the
            // first entry.
            showStr = showStr.Replace("<ID=", "\r\n<ID=");
            if (showStr.Length > 2 && showStr.Substring(0, 2) == "\r\n")
            {
                showStr = showStr.Substring(2, showStr.Length - 2);
            }

            //加入其他
            foreach (var str in otherStrList)
            {
                showStr = str + showStr;
            }
            return showStr;
        }
        /// <summary>
        /// Each fragment that ends a row is followed by "\r\n", so every editor line is one row;
        /// SetSelColor relies on this to turn editor positions into fragment positions.
        /// </summary>
        private string GetShowCommonStr(List<FontMes> showFontList)
        {
            string showStr = string.Empty;
            foreach (var item in showFontList)
            {
                showStr = showStr + item.Str;
                if (item.Feed == true)
                {
                    showStr = showStr + "\r\n";
                }
            }
            return showStr;
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            TextRange textRange = new TextRange(RTBoutput.Document.ContentStart, RTBoutput.Document.ContentEnd);
            // Copies the same text that SaveRemark would write to the cell, and leaves the
            // clipboard unchanged when that text is empty.
            string remarkStr = Util.GetReadRemarkStr(textRange.Text);
            if (!string.IsNullOrEmpty(remarkStr))
            {
                System.Windows.Clipboard.SetText(remarkStr);
            }
        }

        private void InitCbState()
        {
            
        }

        private void ChangeLayer1(object sender, RoutedEventArgs e)
        {
            // Returns while any of the three boxes is still null, since each handler uses all
            // three.
            if (cbLayer1 == null || cbLayer2 == null || cbLayer3 == null)
            {
                return;
            }
            // The box just chosen is disabled and the other two are cleared and enabled, so
            // exactly one layer stays chosen. cbLayer1 selects layer "1", cbLayer2 layer "0" and
            // cbLayer3 layer "2".
            cbLayer1.IsEnabled = false;
            //cb1选中则不点cb2、cb3
            cbLayer2.IsChecked = false;
            cbLayer2.IsEnabled = true;
            cbLayer3.IsChecked = false;
            cbLayer3.IsEnabled = true;
            layerIndex = "1";
            showFontList = lsFontList1;
            textEditor.Text = GetShowCommonStr(showFontList);
        }
        private void ChangeLayer2(object sender, RoutedEventArgs e)
        {
            if (cbLayer1 == null || cbLayer2 == null || cbLayer3 == null)
            {
                return;
            }
            cbLayer1.IsChecked = false;
            cbLayer1.IsEnabled = true;
            cbLayer2.IsEnabled = false;
            cbLayer3.IsChecked = false;
            cbLayer3.IsEnabled = true;
            layerIndex = "0";
            showFontList = lsFontList0;
            textEditor.Text = GetShowCommonStr(showFontList);
        }
        private void ChangeLayer3(object sender, RoutedEventArgs e)
        {
            if (cbLayer1 == null || cbLayer2 == null || cbLayer3 == null)
            {
                return;
            }
            cbLayer1.IsChecked = false;
            cbLayer1.IsEnabled = true;
            cbLayer2.IsChecked = false;
            cbLayer2.IsEnabled = true;
            cbLayer3.IsEnabled = false;
            layerIndex = "2";
            showFontList = lsFontList2;
            textEditor.Text = GetShowCommonStr(showFontList);
        }

        private void EquipClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("版本路径为空", "错误");
                return;
            }
            // The two numbers are the columns read as name and description for each row of this
            // table.
            OpenXls("cfg_equip.xls", 1,20);
        }
        private void ItemClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("版本路径为空", "错误");
                return;
            }
            OpenXls("cfg_item.xls", 1, 20);
        }
        private void SuitClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("版本路径为空", "错误");
                return;
            }
            OpenXls("cfg_suit.xls", 3, 8);
        }
        
        private void OpenXls(string xlsName,int nameIndex,int descIndex)
        {
            filelist = new ObservableCollection<OffsetListInfo>();
            // The table is looked for in the data folder below the path in textBox1.
            string url = Path.Combine(textBox1.Text, "Mir200\\Envir\\Data", xlsName);
            if (!File.Exists(url))
            {
                MessageBox.Show("表不存在", "错误");
                return;
            }
            // The helper is replaced before the read, so SaveRemark writes to this table even if
            // reading fails.
            excelHelper = new NPOIHelper(url);
            try
            {
                ISheet sheet = excelHelper.ReadOnlydXml(true);
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    // Reading stops at the first missing row or empty first cell, so rows after a
                    // gap are not listed.
                    if (row == null || row.GetCell(0) == null)
                    {
                        break;
                    }
                    var tempStr = row.GetCell(0).ToString();
                    // Rows whose first cell contains "//" or is not a whole number are skipped,
                    // which leaves only data rows with a numeric id.
                    if (!tempStr.Contains("//") && int.TryParse(tempStr, out int curId))
                    {
                        string beStr = string.Empty;
                        string endStr = string.Empty;
                        var nameCell = row.GetCell(nameIndex);
                        if (nameCell != null)
                        {
                            beStr = nameCell.ToString();
                        }
                        var remarkCell = row.GetCell(descIndex);
                        if (remarkCell != null)
                        {
                            endStr = remarkCell.ToString();
                        }
                        // Keeps the sheet row index and both column indices so SaveRemark can
                        // write the edited description back to this cell.
                        filelist.Add(new OffsetListInfo(i, beStr, endStr, nameIndex, descIndex));
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading is reported as the file being in use; rows read before
                // the failure stay in the list.
                MessageBox.Show(url + " 被占用", "错误");
            }
            changeColumnWidth();
            OffsetList.ItemsSource = filelist;
        }

        private void item_change(object sender, SelectionChangedEventArgs e)
        {
            if (OffsetList.SelectedIndex < 0 || OffsetList.SelectedIndex > OffsetList.Items.Count - 1)
            {
                return;
            }
            OffsetListInfo item = OffsetList.Items[OffsetList.SelectedIndex] as OffsetListInfo;
            Paragraph paragraph = new Paragraph();
            // The description is put in as one paragraph of plain text and then parsed at once
            // into the layer lists and the editor.
            paragraph.Inlines.Add(new Run(item.FileDesc));
            RTBoutput.Document.Blocks.Clear();
            RTBoutput.Document.Blocks.Add(paragraph);
            ReadOutPutClick(null,null);
        }

        private void TextColorMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opening this picker closes the line-colour picker, and a second picker of the same
            // kind is not opened while one is open.
            if (colorView2 != null)
            {
                colorView2.Close();
                colorView2 = null;
            }
            if (colorView != null)
            {
                return;
            }
            colorView = new ShiftColor(useColorFunc);
            colorView.Show();
            SetWindowOwner(colorView);
        }
        private void ColorMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opening this picker closes the selection picker, and a second line-colour picker is
            // not opened while one is open.
            if (colorView != null)
            {
                colorView.Close();
                colorView = null;
            }
            if (colorView2 != null)
            {
                return;
            }
            colorView2 = new ShiftColor(useColorFunc);
            colorView2.Show();
            SetWindowOwner(colorView2);
        }
        
        /// <summary>
        /// Makes this window the owner of the new picker so that it stays above this window.
        /// </summary>
        private void SetWindowOwner(Window newWindow)
        {
            //获取新窗口
            var dstHwndSource = new System.Windows.Interop.WindowInteropHelper(newWindow);

            var srcHwndSource = new System.Windows.Interop.WindowInteropHelper(this);

            //1.清空当前窗口的原始拥有者
            //将原始拥有者改成0，就是清空原始拥有者
            srcHwndSource.Owner = new IntPtr(0);

            //2.设置新的拥有者为：当前窗口
            //将新的拥有者改成当前窗口的句柄
            dstHwndSource.Owner = srcHwndSource.Handle;
        }

        private void CallColor(int colorIndex)
        {
            // -1 means a picker was closed; clearing both references lets either picker be opened
            // again.
            if (colorIndex == -1)
            {
                colorView = null;
                colorView2 = null;
                return;
            }
            // While the line-colour picker is open, the colour is stored for the line selected in
            // TypeQg and shown in the swatch, and no text is recoloured until SetAllColor runs.
            if (colorView2 != null)
            {
                var cBrush = GetUseColor(colorIndex);
                colorTextbox.Background = cBrush;
                colorTextbox.Text = colorIndex.ToString();
                // The key is one-based to match the entry texts in TypeQg and the row + 1 lookup
                // in SetAllColor.
                int startIndex = TypeQg.SelectedIndex + 1;
                if (nowColorDic.TryGetValue(startIndex,out int scIndex))
                {
                    nowColorDic[startIndex] = colorIndex;
                }
                else
                {
                    nowColorDic.Add(startIndex, colorIndex);
                }
                return;
            }
            SetSelColor(colorIndex);
        }
        /// <summary>
        /// Recolours the editor selection by splitting the fragments it covers and giving the
        /// selected parts the new colour. It counts characters without line breaks, because
        /// fragments hold no line breaks.
        /// </summary>
        private void SetSelColor(int colorIndex)
        {
            // The groups follow showFontList order, which MergeList keeps sorted by row, so
            // fontIndex below is also the position in showFontList.
            Dictionary<int, List<FontMes>> rowFontList = new Dictionary<int, List<FontMes>>();
            foreach (var f in showFontList)
            {
                if (rowFontList.TryGetValue(f.Row, out List<FontMes> lsFontList))
                {
                    lsFontList.Add(f);
                }
                else
                {
                    List<FontMes> rowfik = new List<FontMes>();
                    rowfik.Add(f);
                    rowFontList.Add(f.Row, rowfik);
                }
            }
            // Each "\r\n" before the selection takes two positions in the editor but none in the
            // fragments. For "AB\r\nCDE" with the selection starting at "D" (position 5), one line
            // break is counted and 3 characters come before it.
            var count = System.Text.RegularExpressions.Regex.Matches(textEditor.Text.Substring(0, textEditor.SelectionStart), "\r\n", RegexOptions.Compiled).Count;
            int beforeCharCount = textEditor.SelectionStart - count * 2;
            int selCharCount = textEditor.SelectedText.Replace("\r\n", "").Length;
            int nowCharCount = 0;

            int fontIndex = 0;
            bool forBreak = false;
            foreach (var font in rowFontList)
            {
                // The loop runs over the grouped lists while inserting into showFontList, so the
                // inserts do not disturb the loop; the fragment objects are the same in both, so
                // edits to f apply to showFontList.
                foreach (var f in font.Value)
                {
                    int strLength = f.Str.Length;
                    if (strLength == 0)
                    {
                        fontIndex++;
                        continue;
                    }
                    // nowCharCount is the number of characters before this fragment; only
                    // fragments reaching past the selection start are split.
                    if (strLength + nowCharCount > beforeCharCount)
                    {
                        // The fragment ends inside the selection, so its tail takes the new colour
                        // and the old row end. For "ABCD" at 0 with the selection starting at 2
                        // and 5 long, "AB" stays, "CD" is recoloured, and 3 characters are left to
                        // colour from position 4.
                        if (nowCharCount + strLength <= beforeCharCount + selCharCount)
                        {
                            var row = f.Row;
                            var layer = f.Layer;
                            var feed = f.Feed;
                            var str = f.Str;
                            var beforeStr = f.Str.Substring(0, beforeCharCount - nowCharCount);
                            f.Str = beforeStr;
                            f.Feed = false;
                            var editStr = str.Substring(beforeCharCount - nowCharCount, nowCharCount + strLength - beforeCharCount);
                            showFontList.Insert(fontIndex + 1, new FontMes(row, editStr, colorIndex.ToString(), layer, feed));
                            selCharCount -= nowCharCount + strLength - beforeCharCount;
                            beforeCharCount = nowCharCount + strLength;
                            nowCharCount += strLength;
                            fontIndex += 2;
                            // fontIndex skips both the shortened fragment and the inserted one.
                            continue;
                        }
                        else
                        {
                            // The selection ends inside this fragment, so it splits into left,
                            // selected and right parts, with the old colour and row end on the
                            // right part. Following the example above, "EFGH" at 4 gives "", "EFG"
                            // and "H". With an empty selection the middle part is empty, and
                            // MergeList removes it and joins the two halves again.
                            var row = f.Row;
                            var color = f.Color;
                            var layer = f.Layer;
                            var feed = f.Feed;
                            var str = f.Str;
                            var beforeStr = f.Str.Substring(0, beforeCharCount - nowCharCount);
                            f.Str = beforeStr;
                            f.Feed = false;
                            var editStr = str.Substring(beforeCharCount - nowCharCount, selCharCount);
                            showFontList.Insert(fontIndex + 1, new FontMes(row, editStr, colorIndex.ToString(), layer, false));
                            var endStr = str.Substring(beforeCharCount - nowCharCount + selCharCount, nowCharCount + strLength - beforeCharCount - selCharCount);
                            showFontList.Insert(fontIndex + 2, new FontMes(row, endStr, color.ToString(), layer, feed));
                            beforeCharCount = nowCharCount + strLength;
                            selCharCount = 0;
                            forBreak = true;
                            break;
                        }
                    }
                    nowCharCount += strLength;
                    fontIndex++;
                }
                if (forBreak)
                {
                    break;
                }
            }
            // Merging removes empty parts and joins neighbours that now share a colour; the editor
            // text is left as is because the characters did not change.
            MergeList();
            RushRTPreview();
        }
        private SolidColorBrush GetUseColor(int colorIndex)
        {
            string colorStr = string.Empty;
            // Unknown indexes fall back to the colour at index 0; the alpha part of the colour is
            // not used.
            if (!colorDic.TryGetValue(colorIndex, out colorStr))
            {
                colorStr = colorDic[0];
            }
            System.Drawing.Color drawingColor = System.Drawing.ColorTranslator.FromHtml(colorStr);
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(drawingColor.R, drawingColor.G, drawingColor.B));
        }

        private void SetAllColor(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(RTPreview.Selection.Text);
            foreach (var item in showFontList)
            {
                if (nowColorDic.TryGetValue(item.Row + 1, out int color))
                {
                    item.Color = color;
                }
            }
            MergeList();
            RushRTPreview();
        }
        private void AddCuttingLine(object sender, RoutedEventArgs e)
        {
            int row = 0;
            if (showFontList.Count > 0)
            {
                // The last fragment is made to end its row so the dash line starts a new row below
                // it.
                var font = showFontList[showFontList.Count - 1];
                font.Feed = true;
                row = font.Row + 1;
            }
            showFontList.Add(new FontMes(row, "——————————————", defColor, layerIndex, true));
            textEditor.Text = GetShowCommonStr(showFontList);
            RushRTPreview();
        }

        private void RushRTPreview()
        {
            // Each fragment that ends a row closes a paragraph; fragments after the last row end
            // go into a final paragraph of their own.
            RTPreview.Document.Blocks.Clear();
            var paragraph = new Paragraph();
            foreach (var item in showFontList)
            {
                string str = item.Str;
                SolidColorBrush brush = GetUseColor(item.Color);
                if (paragraph == null)
                {
                    paragraph = new Paragraph();
                }
                if (item.Feed)
                {
                    Run run = new Run(str);
                    run.Foreground = brush;
                    paragraph.Inlines.Add(run);
                    RTPreview.Document.Blocks.Add(paragraph);
                    paragraph = null;
                }
                else
                {
                    Run run = new Run(str);
                    run.Foreground = brush;
                    paragraph.Inlines.Add(run);
                }
            }
            if (paragraph != null)
            {
                RTPreview.Document.Blocks.Add(paragraph);
            }
        }
        private void TETextChange(object sender, EventArgs e)
        {
            if (RTPreview == null || RTBoutput == null)
            {
                return;
            }
            // Every edit rebuilds the active layer's fragments, then the coloured preview.
            SaveShowFontList(textEditor.Text);
            RushRTPreview();
        }
        private void RTPChange(object sender, TextChangedEventArgs e)
        {
            // Replaces all of RTBoutput with the markup rebuilt from the three layer lists as one
            // paragraph, which is the text SaveRemark and CopyClick later read.
            string str = GetShowFontStr();
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.Add(new Run(str));
            RTBoutput.Document.Blocks.Clear();
            RTBoutput.Document.Blocks.Add(paragraph);
        }

        private void QgSelChange(object sender, SelectionChangedEventArgs e)
        {
            if (nowColorDic == null)
            {
                return;
            }

            // Shows the colour stored for the chosen line, or colour 0 when none is stored yet.
            int startLineIndex = TypeQg.SelectedIndex + 1;
            if (nowColorDic.TryGetValue(startLineIndex, out int color))
            {
                var cBrush = GetUseColor(color);
                colorTextbox.Background = cBrush;
                colorTextbox.Text = color.ToString();
            }
            else
            {
                var cBrush = GetUseColor(0);
                colorTextbox.Background = cBrush;
                colorTextbox.Text = "0";
            }
        }
        private void TextSearch(object sender, TextChangedEventArgs e)
        {
            if(filelist == null)
            {
                return;
            }
            changeColumnWidth();
            // An empty search shows the full list again; otherwise the match on the name is
            // case-sensitive.
            if (string.IsNullOrEmpty(SearchText.Text))
            {
                OffsetList.ItemsSource = filelist;
                return;
            }
            string testStr = SearchText.Text;
            ObservableCollection<OffsetListInfo> newfilelist = new ObservableCollection<OffsetListInfo>();
            foreach (var item in filelist)
            {
                if (item.file_name.Contains(testStr))
                {
                    newfilelist.Add(item);
                }
            }
            OffsetList.ItemsSource = newfilelist;
        }
        private void changeColumnWidth()
        {
            // Setting a fixed width and then NaN again makes each auto-sized column measure its
            // width again for the new items.
            foreach (GridViewColumn gvc in (OffsetList.View as GridView).Columns)
            {
                //判断是否为自动适应宽度(Nan)
                if (Double.IsNaN(gvc.Width))
                {
                    //固定宽度
                    gvc.Width = gvc.ActualWidth;
                }
                //自动适应宽度
                gvc.Width = Double.NaN;
            }
        }
    }
}
