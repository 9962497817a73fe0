/*
 * Edits a list of text lines, each with two color codes, renders them into two rich-text previews
 * and serializes everything into one '|'-separated string in RTBoutput, which ReadOutPutClick can
 * parse back. MainLoaded loads the color tables, starts a one-second timer that keeps an empty row
 * at the end of the list, and builds the color palette. Each edit path (text, colors, mode
 * switches, the lower preview) ends in RushRTPreview, which redraws RTPreview1 and then rebuilds
 * the output string, so the output follows the list. The fields selType, selIndex and selChange
 * decide what a palette click recolors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Colors = System.Windows.Media.Colors;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;

namespace WpfApp1
{
    /// <summary>
    /// ShiftSuitText.xaml 的交互逻辑
    /// </summary>
    public partial class ShiftSuitText : Window
    {
        private const string FolderName = "ShiftSuitText";

        /// <summary>
        /// Maps a color code to an HTML color string. The palette, GetUseColor and each
        /// SuitTextInfo read it.
        /// </summary>
        private Dictionary<int, string> colorDic;
        /// <summary>
        /// Keyed by the '#rrggbb' strings that BrushToHex produces, it maps a preview color back to
        /// its code for GetRTPreviewStr.
        /// </summary>
        private Dictionary<string, string> nowColorDic;
        /// <summary>
        /// Hides the message banner 1.5 s after the last ShowMessageLable call. It is created in
        /// MainLoaded, so messages must not be shown before the window has loaded.
        /// </summary>
        private System.Windows.Forms.Timer timerGetTime;

        /// <summary>
        /// selIndex is the item index and selChange picks which of its colors a palette click
        /// changes: 0 means SetColor1 and anything else means SetColor2. TbPMLBDBz and TbPMLBD2 set
        /// both.
        /// </summary>
        private int selIndex;
        private int selChange;
        /// <summary>
        /// Becomes 1 after GotFocus1 and 2 after GotFocus2. Only the value 1 is tested, and it
        /// makes a palette click recolor the RTPreview2 selection instead of a list item.
        /// </summary>
        private int selType;
        public ShiftSuitText()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();

        }


        /// <summary>
        /// False while item_change reloads RTPreview2, so the text changes that the reload fires in
        /// RTPChange skip the item-selection prompt.
        /// </summary>
        private bool changeRTPMes = true;
        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            colorDic = Util.GetColortType();
            nowColorDic = Util.GetColortToIdDir();
            timerGetTime = new System.Windows.Forms.Timer();
            timerGetTime.Tick += new EventHandler(HandleTime);
            timerGetTime.Interval = 1500;

            var timer = new System.Windows.Forms.Timer();
            timer.Tick += new EventHandler(UpdataList);
            timer.Interval = 1000;
            timer.Start();
            var items = new ObservableCollection<SuitTextInfo>();
            // Row 0 is the title row, and later rows are the pieces counted after it.
            items.Add(new SuitTextInfo(colorDic, "", 0));
            txtList.ItemsSource = items;
            InitAllSelColor();
        }
        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            mesShow.Visibility = Visibility.Hidden;
        }

        public void HandleTime(Object myObject, EventArgs myEventArgs)
        {
            // The timer is stopped first so the fade-out runs once per message instead of every
            // 1.5 s.
            timerGetTime.Stop();
            DoubleAnimation myDoubleAnimation = new DoubleAnimation(1.0, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            myDoubleAnimation.Completed += AnimationHeightCompleted;
            mesShow.BeginAnimation(OpacityProperty, myDoubleAnimation);
        }
        private void ShowMessageLable(string str)
        {
            MessageLable.Content = str;
            // Starting from zero opacity makes each message fade in again, even when an earlier
            // one is still showing.
            mesShow.Opacity = 0;
            mesShow.Visibility = Visibility.Visible;
            DoubleAnimation myDoubleAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            mesShow.BeginAnimation(OpacityProperty, myDoubleAnimation);
            // Restarting the timer keeps the banner up for 1.5 s after the latest call.
            timerGetTime.Stop();
            timerGetTime.Start();
        }


        private void Helpclick(object sender, EventArgs e)
        {
            Util.OpenSelPath($@"http://help.example:9999/shipin/wpbz.mp4");
        }

        private void InitAllSelColor()
        {
            // Each swatch is a re-parsed copy of the hidden template, laid out ten per line on
            // 22-pixel lines. For example, j = 22 sits at (82, 44).
            string xamlColorGrid = XamlWriter.Save(colorGrid);
            colorGrid.Visibility = Visibility.Hidden;
            int j = 0;
            foreach (KeyValuePair<int, string> kvp in colorDic)
            {
                int row = j % 10;
                double y = Math.Floor((double)(j / 10));
                Grid grid = XamlReader.Parse(xamlColorGrid) as Grid;
                grid.Margin = new System.Windows.Thickness(row * 41, y * 22, 0, 0);
                grid.Tag = kvp.Key;
                grid.Visibility = Visibility.Visible;
                grid.MouseLeftButtonDown += SelColorMouseLBD;
                this.addGrid.Children.Add(grid);
                try
                {
                    System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(kvp.Value);
                    SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
                    grid.Background = brush;
                    System.Windows.Controls.Label label = (grid.Children[0] as System.Windows.Controls.Label);
                    label.Content = kvp.Key;
                    /* 颜色取反*/
                    byte bColor1 = GetColorByte(color.R);
                    byte bColor2 = GetColorByte(color.G);
                    byte bColor3 = GetColorByte(color.B);
                    label.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(bColor1, bColor2, bColor3));
                    j++;
                }
                catch (Exception) { }

            }
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this editor shows the main window again when Util.mainScene is set.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(RTBoutput.Text))
            {
                Clipboard.SetText(RTBoutput.Text);
                ShowMessageLable("复制成功");
            }
        }
        /// <summary>
        /// Parses RTBoutput back into the list. The text is split on '|' with empty pieces dropped,
        /// and at least three pieces are needed, otherwise the list becomes empty. The second piece
        /// marks the mode: '*' means each piece carries its own lower-preview text after its first
        /// ':'. Anything else is the count that RushRTBoutput wrote, and the shared lower-preview
        /// text follows the first ':' of the last piece.
        /// </summary>
        private void ReadOutPutClick(object sender, RoutedEventArgs e)
        {
            String outputStr = RTBoutput.Text;
            RTPreview2.Document.Blocks.Clear();
            if (string.IsNullOrEmpty(outputStr))
            {
                return;
            }
            var items = new ObservableCollection<SuitTextInfo>();
            string[] suitStr = outputStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (suitStr.Length > 2)
            {
                // For example, 'T|*|A:x|B' gives title T, then A with its own text x, then B with
                // none. suitStr[0] is passed on unsplit.
                if (suitStr[1] == "*")
                {
                    cbShowOne.IsChecked = true;
                    string titleStr = suitStr[0];
                    items.Add(new SuitTextInfo(colorDic, titleStr, items.Count));

                    for (int i = 2; i < suitStr.Length; i++)
                    {
                        string perStr = suitStr[i];
                        int index = perStr.IndexOf(':');
                        if (index == -1)
                        {
                            // A piece without ':' has no text of its own.
                            SuitTextInfo stiNoText = new SuitTextInfo(colorDic, perStr, items.Count);
                            stiNoText.aloneStr = "";
                            items.Add(stiNoText);
                            continue;
                        }
                        // Only the first ':' splits, so any further colons stay in the piece's own
                        // text.
                        string subPerStr = perStr.Substring(0, index);
                        string subPerStrXaml = perStr.Substring(index + 1, perStr.Length - index - 1);
                        SuitTextInfo sti = new SuitTextInfo(colorDic, subPerStr, items.Count);
                        sti.aloneStr = subPerStrXaml;
                        items.Add(sti);
                    }

                }
                else
                {
                    cbShowOne.IsChecked = false;
                    // For example, 'T|2|A|B:<...>' keeps T, A and B and renders '<...>' in
                    // RTPreview2. The count at index 1 is skipped and recomputed when the output
                    // is rebuilt.
                    string titleStr = suitStr[suitStr.Length - 1];
                    int index = titleStr.IndexOf(':');
                    if (index == -1)
                    {
                        // When the last piece has no ':', the list is left unchanged, although
                        // RTPreview2 has already been cleared.
                        return;
                    }
                    string str1 = titleStr.Substring(0, index);
                    string subPerStrXaml = titleStr.Substring(index + 1, titleStr.Length - index - 1);
                    suitStr[suitStr.Length - 1] = str1;

                    string titlePer = suitStr[0];
                    items.Add(new SuitTextInfo(colorDic, titlePer, items.Count));
                    for (int i = 2; i < suitStr.Length; i++)
                    {

                        string perStr = suitStr[i];
                        items.Add(new SuitTextInfo(colorDic, perStr, items.Count));
                    }
                    RushRTPreview2(subPerStrXaml);
                }
            }

            // RushRTPreview ends by rebuilding RTBoutput from the parsed list.
            txtList.ItemsSource = items;
            RushRTPreview();

        }

        /// <summary>
        /// Reverses GetRTPreviewStr. The text is split on '&gt;\&lt;' into paragraphs and each
        /// paragraph on '&gt;&lt;' into runs; one outer '&lt;' and '&gt;' is stripped and each run
        /// must read 'text/FCOLOR=code'. For example,
        /// '&lt;Hi/FCOLOR=3&gt;&lt;Yo/FCOLOR=x&gt;\&lt;Z/FCOLOR=1&gt;' gives one paragraph with Hi
        /// in color 3 and Yo in the default color, then a second paragraph with Z in color 1.
        /// </summary>
        private void RushRTPreview2(String str)
        {
            RTPreview2.Document.Blocks.Clear();

            string[] suitStr = str.Split(new string[] { ">\\<" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string perStr in suitStr)
            {
                Paragraph para = new Paragraph();

                string[] pStrArray = perStr.Split(new string[] { "><" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string pStr in pStrArray)
                {
                    string pStr2 = pStr;
                    // Pieces under two characters, pieces with empty text and pieces with more
                    // than one '/FCOLOR=' are all dropped.
                    if (pStr2.Length >= 2)
                    {
                        if (pStr2[0] == '<')
                        {
                            pStr2 = pStr2.Substring(1, (pStr2.Length - 1));
                        }
                        if (pStr2[pStr2.Length - 1] == '>')
                        {
                            pStr2 = pStr2.Substring(0, (pStr2.Length - 1));
                        }
                        var tempArray = pStr2.Split(new string[] { "/FCOLOR=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (tempArray.Length == 2)
                        {
                            System.Windows.Documents.Run run = new System.Windows.Documents.Run(tempArray[0]);
                            int findex;
                            if (int.TryParse(tempArray[1], out findex))
                            {
                                // A code missing from colorDic falls back to the color of code 0
                                // through GetUseColor.
                                SolidColorBrush p2_color = GetUseColor(findex);
                                run.Foreground = p2_color;
                            }
                            para.Inlines.Add(run);
                        }
                    }
                }
                RTPreview2.Document.Blocks.Add(para);

            }

        }




        /// <summary>
        /// Tag holds the item index, and clicking this label aims the next palette click at the
        /// item's second color. TbPMLBDBz below does the same for the first color.
        /// </summary>
        private void TbPMLBD2(object sender, MouseButtonEventArgs e)
        {
            int index = (int)((sender as System.Windows.Controls.Label).Tag);
            selIndex = index;
            selChange = 1;

        }
        private void TbPMLBDBz(object sender, MouseButtonEventArgs e)
        {
            int index = (int)((sender as System.Windows.Controls.Label).Tag);
            selIndex = index;
            selChange = 0;

        }

        /// <summary>
        /// Redraws RTPreview1 with one paragraph per non-empty item, and the first paragraph gets a
        /// progress suffix and font size 20. With N non-empty items the suffix is (0/N-1) when
        /// rbActition1 is checked and (N-1/N-1) otherwise; four items give (0/3) or (3/3). The same
        /// radio button picks Color1 or Color2 for every line.
        /// </summary>
        private void RushRTPreview()
        {
            RTPreview1.Document.Blocks.Clear();
            var items = txtList.ItemsSource as ObservableCollection<SuitTextInfo>;
            if (items == null)
            {
                return;
            }
            bool needChonge = (bool)(rbActition1.IsChecked == true);
            bool isFirst = true;
            int allCount = 0;
            foreach (SuitTextInfo sti0 in items)
            {
                if (!String.IsNullOrEmpty(sti0.Text))
                {
                    allCount++;
                }
            }
            foreach (SuitTextInfo sti in items)
            {
                Paragraph para = new Paragraph();
                String showStr = sti.Text;
                if (String.IsNullOrEmpty(showStr))
                {
                    continue;
                }
                if (isFirst)
                {
                    int sunCount = allCount - 1;
                    if (needChonge)
                    {
                        showStr += $"({0}/{sunCount})";
                    }
                    else
                    {
                        showStr += $"({sunCount}/{sunCount})";
                    }
                }
                System.Windows.Documents.Run run1 = new System.Windows.Documents.Run(showStr);
                if (isFirst)
                {
                    run1.FontSize = 20;
                    isFirst = false;
                }
                if (needChonge)
                {
                    run1.Foreground = sti.Color1;
                }
                else
                {
                    run1.Foreground = sti.Color2;
                }
                para.Inlines.Add(run1);

                RTPreview1.Document.Blocks.Add(para);
            }
            // Each line is counted as 18 pixels tall. Four lines give 72, so RTPreview2 gets 476 -
            // 72 - 10 = 394 and gridShowMes gets 97. With no lines both heights are left as they
            // are.
            int perHight = 18;
            int allHight = RTPreview1.Document.Blocks.Count * perHight;
            if (allHight > 0)
            {
                RTPreview2.Height = 476 - allHight - 10;
                gridShowMes.Height = allHight + 25;

            }
            RushRTBoutput();
        }
        /// <summary>
        /// Writes each non-empty item as 'CTxt1#CTxt2/Text', joined by '|'. Right after the first
        /// item comes '|*' in per-item mode, or '|N' where N is the number of non-empty items minus
        /// one. Per-item mode also appends ':' and the item's own text to each item; shared mode
        /// appends ':' and the RTPreview2 string once at the end. With three items in shared mode:
        /// 'a#b/T|2|a#b/A|a#b/B:&lt;x/FCOLOR=1&gt;'.
        /// </summary>
        private void RushRTBoutput()
        {
            var items = txtList.ItemsSource as ObservableCollection<SuitTextInfo>;
            if (items == null)
            {
                return;
            }

            int allCount = 0;
            foreach (SuitTextInfo sti in items)
            {
                if (!String.IsNullOrEmpty(sti.Text))
                {
                    allCount++;
                }
            }
            string outStr = "";
            // yicunhuoS counts the items written so far, and the mode marker follows only when it
            // is zero.
            int yicunhuoS = 0;
            foreach (SuitTextInfo sti in items)
            {
                if (!String.IsNullOrEmpty(sti.Text))
                {
                    string temp0 = sti.CTxt1 + "#" + sti.CTxt2 + "/" + sti.Text;
                    if (!String.IsNullOrEmpty(outStr))
                    {
                        temp0 = "|" + temp0;
                    }
                    if ((bool)(cbShowOne.IsChecked == true) && !String.IsNullOrEmpty(sti.aloneStr))
                    {
                        temp0 += $":{sti.aloneStr}";
                    }
                    outStr += temp0;
                    if (yicunhuoS == 0)
                    {
                        if ((bool)(cbShowOne.IsChecked == true))
                        {
                            outStr += "|*";
                        }
                        else
                        {
                            outStr += $"|{allCount - 1}";
                        }
                    }
                    yicunhuoS++;
                }
            }
            if (!(bool)(cbShowOne.IsChecked == true))
            {
                string showStr = GetRTPreviewStr();
                outStr += ":" + showStr;
            }
            RTBoutput.Text = outStr;
        }
        /// <summary>
        /// Serializes RTPreview2 as '&lt;text/FCOLOR=code&gt;' per run, in the form RushRTPreview2
        /// reads back. A color not found in nowColorDic is written as code 255.
        /// </summary>
        private string GetRTPreviewStr()
        {
            string subPer0 = "";
            System.Windows.Documents.Run tempRun;
            int index = 0;
            foreach (Block temp in RTPreview2.Document.Blocks)
            {
                // Only Paragraph blocks and Run inlines are written, and each Run needs a
                // SolidColorBrush foreground.
                foreach (System.Windows.Documents.Inline temp0 in (temp as Paragraph)?.Inlines ?? (IEnumerable<System.Windows.Documents.Inline>)new System.Windows.Documents.Inline[0])
                {
                    tempRun = temp0 as System.Windows.Documents.Run;
                    if (tempRun == null)
                    {
                        continue;
                    }
                    var colorBrushh = tempRun.Foreground;
                    string color = "255";
                    string hexColor = BrushToHex(colorBrushh);
                    if (nowColorDic.TryGetValue(hexColor, out string value))
                    {
                        color = value;
                    }
                    subPer0 += $"<{tempRun.Text}/FCOLOR={color}>";

                }
                // index counts every block, so '\' separates blocks but does not follow the last
                // one.
                index++;
                if (index != RTPreview2.Document.Blocks.Count)
                {
                    subPer0 += $"\\";
                }
            }
            return subPer0;
        }
        /// <summary>
        /// This handler can run before RTPreview1 is assigned, and it returns early in that case.
        /// </summary>
        private void RbActivationCheck(object sender, RoutedEventArgs e)
        {
            if (RTPreview1 == null)
            {
                return;
            }
            RushRTPreview();
        }
        /// <summary>
        /// The TextBox Tag carries its item index. An index past the end of the list is ignored,
        /// and the same collection is reassigned before the redraw.
        /// </summary>
        private void ListTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            int index = (int)(tb.Tag);

            var items = txtList.ItemsSource as ObservableCollection<SuitTextInfo>;
            if (items.Count > index)
            {
                items[index].Text = tb.Text;
            }
            txtList.ItemsSource = items;
            RushRTPreview();
        }

        /// <summary>
        /// In per-item mode, copies the RTPreview2 contents into the selected item's own text. A
        /// user edit needs a selected row other than row 0; otherwise a prompt is shown and nothing
        /// is saved or redrawn. The check is skipped during item_change's reload, and an empty
        /// preview leaves the item's text unchanged.
        /// </summary>
        private void RTPChange(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if ((bool)(cbShowOne.IsChecked == true))
            {
                if (changeRTPMes)
                {
                    if (txtList.SelectedIndex < 1 || txtList.SelectedIndex > (txtList.Items.Count - 1))
                    {
                        System.Windows.MessageBox.Show("请选择装备", "提示");
                        return;
                    }
                }
                string allRTP = GetRTPreviewStr();
                if (!string.IsNullOrEmpty(allRTP))
                {
                    var items = txtList.ItemsSource as ObservableCollection<SuitTextInfo>;
                    if (items == null)
                    {
                        return;
                    }
                    int index = 0;
                    foreach (SuitTextInfo sti in items)
                    {
                        if (index == txtList.SelectedIndex)
                        {
                            sti.aloneStr = allRTP;
                            break;
                        }
                        index++;
                    }
                }

            }
            RushRTPreview();
        }



        /// <summary>
        /// When selType is 1, the click colors the selected text in RTPreview2 and does nothing if
        /// the selection is empty. Otherwise the swatch key, as a string, becomes Color1 (selChange
        /// 0) or Color2 of item selIndex, and an index past the list only redraws.
        /// </summary>
        private void SelColorMouseLBD(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            if (selType == 1)
            {
                int colorIndex = (int)(grid.Tag);
                var selectedBrush = GetUseColor(colorIndex);
                var selection = RTPreview2.Selection;

                if (selection.IsEmpty)
                {
                    return;
                }

                selection.ApplyPropertyValue(
                    System.Windows.Documents.TextElement.ForegroundProperty, selectedBrush);

                return;
            }


            string colort = grid.Tag.ToString();

            var items = txtList.ItemsSource as ObservableCollection<SuitTextInfo>;
            if (items.Count > selIndex)
            {
                if (selChange == 0)
                {
                    items[selIndex].SetColor1(colort);
                }
                else
                {
                    items[selIndex].SetColor2(colort);
                }
            }
            txtList.ItemsSource = items;
            RushRTPreview();

        }
        /// <summary>
        /// An unknown code uses the color of code 0. The HTML string is parsed by ColorTranslator
        /// and its alpha is dropped.
        /// </summary>
        private SolidColorBrush GetUseColor(int colorIndex)
        {
            string colorString = string.Empty;
            if (!colorDic.TryGetValue(colorIndex, out colorString))
            {
                colorString = colorDic[0];
            }
            System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(colorString);
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
        }
        /// <summary>
        /// Inverts a channel but lifts middle values to 255. For example, 128 gives 127, which lies
        /// in 101..149 and so becomes 255; 0 gives 255; 200 gives 55.
        /// </summary>
        private byte GetColorByte(byte color)
        {
            byte ss = (byte)(255 - color);
            if (ss > 100 && ss < 150)
            {
                ss = 255;
            }
            return ss;
        }
        /// <summary>
        /// Formats the brush color as lowercase '#rrggbb' without alpha, so (255, 0, 16) gives
        /// '#ff0010'.
        /// </summary>
        private string BrushToHex(System.Windows.Media.Brush brush)
        {
            SolidColorBrush scb = (SolidColorBrush)brush;
            string scbStr = scb.Color.R.ToString("X2") + scb.Color.G.ToString("X2") + scb.Color.B.ToString("X2");
            return "#" + scbStr.ToLower();
        }

        /// <summary>
        /// Runs every second. When no item has empty text, it appends a blank item whose index is
        /// the current count, so a full list gains an empty row within a second.
        /// </summary>
        public void UpdataList(Object myObject, EventArgs myEventArgs)
        {

            if (txtList == null)
            {
                return;
            }

            var items = txtList.ItemsSource as ObservableCollection<SuitTextInfo>;
            if (items == null)
            {
                return;
            }
            int count = items.Count;
            int index = 0;
            foreach (SuitTextInfo temp0 in items)
            {
                index++;
                if (!String.IsNullOrEmpty(temp0.text))
                {
                    count--;
                }
            }
            if (count == 0)
            {
                items.Add(new SuitTextInfo(colorDic, "", index));
                txtList.ItemsSource = items;
            }
        }

        private void GotFocus1(object sender, RoutedEventArgs e)
        {
            this.selType = 1;
        }
        private void GotFocus2(object sender, RoutedEventArgs e)
        {
            this.selType = 2;
        }

        private void CbShowOneClick(object sender, RoutedEventArgs e)
        {
            RushRTPreview();
        }

        /// <summary>
        /// In per-item mode, loads the selected item's own text into RTPreview2. changeRTPMes is
        /// false during the reload, so RTPChange stores the text back without prompting, and it is
        /// set to true again on both exit paths.
        /// </summary>
        private void item_change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ((bool)(cbShowOne.IsChecked == true))
            {
                changeRTPMes = false;
                RTPreview2.Document.Blocks.Clear();
                if (txtList.SelectedIndex < 0 || txtList.SelectedIndex > (txtList.Items.Count - 1))
                {
                    changeRTPMes = true;
                    return;
                }
                var temp = this.txtList.Items[txtList.SelectedIndex] as SuitTextInfo;
                RushRTPreview2(temp.aloneStr);
                changeRTPMes = true;
            }

        }

        /// <summary>
        /// Opens an image from the tools folder under the current directory, but only when the file
        /// exists.
        /// </summary>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            string tempPath = System.IO.Path.Combine(Environment.CurrentDirectory, @"tools", "remarkDev2.jpg");
            if (File.Exists(tempPath))
            {
                Util.OpenSelPath(tempPath);
            }
        }

    }
}
