/*
 * Lets the user browse the skill rows of cfg_magicinfo.xls under a chosen server folder, edit each
 * row's description as coloured rich text and write it back to the sheet. OpenXls fills filelist
 * from the sheet, and TextSearch filters it into the list view. Selecting a row puts its
 * description into RTBoutput, and ReadOutPutClick renders that description into RTPreview0.
 * Recolouring a preview selection with the palette built by InitAllSelColor changes its runs, and
 * RTPChange rebuilds the tag text from them through GetShowFontStr. SaveRemark writes RTBoutput
 * into every selected row of the file that OpenXls last read in full.
 */
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using WpfApp1.tools;
using MessageBox = System.Windows.MessageBox;

namespace WpfApp1
{
    /// <summary>
    /// SkillText.xaml 的交互逻辑
    /// </summary>
    public partial class SkillText : Window
    {
        /// <summary>
        /// Settings key under which Util saves and restores the chosen server folder.
        /// </summary>
        const string FolderName = "SkillText";
        /// <summary>
        /// Path of the sheet that OpenXls last read in full. It is empty while a read is in
        /// progress or after a read failed, and SaveRemark refuses to write while it is empty.
        /// </summary>
        private string nowXlsPath;
        /// <summary>
        /// Palette id to colour string, used to draw tags and to build the swatches. GetUseColor
        /// needs an entry with id 0 as its fallback.
        /// </summary>
        private Dictionary<int, string> colorDic;
        /// <summary>
        /// Lower-case "#rrggbb" hex to id string. GetShowFontStr uses this reverse lookup to turn a
        /// preview run's colour back into a tag id.
        /// </summary>
        private Dictionary<string, string> nowColorDic;

        /// <summary>
        /// Every row read from the sheet. TextSearch filters it without changing it, and it is null
        /// until the first OpenXls call.
        /// </summary>
        private ObservableCollection<OffsetListInfo> filelist;
        /// <summary>
        /// Hides the status message 1.5 seconds after it was last shown.
        /// </summary>
        private System.Windows.Forms.Timer timerGetTime;
        /// <summary>
        /// Stays false until MainLoaded has run, so RTPChange ignores preview text changes made
        /// while the window is still loading.
        /// </summary>
        private bool isRushText;
        public SkillText()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();

            // A WinForms timer raises Tick on the thread that created it, which is the UI thread
            // here, so HandleTime can animate mesShow directly.
            timerGetTime = new System.Windows.Forms.Timer();
            timerGetTime.Tick += new EventHandler(HandleTime);
            timerGetTime.Interval = 1500;
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalMirserver");
            // Both colour tables must be loaded before InitAllSelColor builds swatches and before
            // any tag is rendered or rebuilt.
            colorDic = Util.GetColortType();
            nowColorDic = Util.GetColortToIdDir();
            isRushText = true;
            InitAllSelColor();
        }

        #region 显示消失动画

        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            mesShow.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Stops the timer so it fires once per message, then fades mesShow from 1 to 0 over 0.3
        /// seconds. The completion handler hides it once the fade ends.
        /// </summary>
        public void HandleTime(object myObject, EventArgs myEventArgs)
        {
            timerGetTime.Stop();
            DoubleAnimation doubleanimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            doubleanimation.Completed += new EventHandler(this.AnimationHeightCompleted);
            mesShow.BeginAnimation(UIElement.OpacityProperty, doubleanimation);
        }

        /// <summary>
        /// Fades the message in from 0 over 0.3 seconds. Stopping and restarting the timer means a
        /// message shown while another is visible stays for a fresh 1.5 seconds before fading out.
        /// </summary>
        private void ShowMessageLable(string str)
        {
            this.MessageLable.Content = str;
            mesShow.Opacity = 0;
            mesShow.Visibility = Visibility.Visible;
            DoubleAnimation doubleanimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            mesShow.BeginAnimation(UIElement.OpacityProperty, doubleanimation);
            timerGetTime.Stop();
            timerGetTime.Start();
        }

        #endregion

        private void Helpclick(object sender, System.EventArgs e)
        {
            Util.OpenSelPath("http://video-help.example:9999/shipin/wpbz.mp4");
        }

        /// <summary>
        /// Shows the main window again when this window closes, if one is registered.
        /// </summary>
        private void Windows_close(object sender, EventArgs e)
        {
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
                // ShowNewFolderButton为true表示用户可以建立一个新的文件夹，false表示用户不能建立新的文件夹。
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Every edit of the folder path is saved and the skill sheet is reloaded from it, taking
        /// names from column 2 and descriptions from column 4.
        /// </summary>
        private void TextBoxChange(object sender, TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text, "generalMirserver");
            OpenXls("cfg_magicinfo.xls", 2, 4);
            
        }
        private void TextSearch(object sender, TextChangedEventArgs e)
        {
            // Nothing has been loaded yet, so there is nothing to filter.
            if (filelist == null)
            {
                return;
            }
            changeColumnWidth();
            // An empty search shows the full list. Otherwise a new collection holds the rows whose
            // file_name contains the text, using string.Contains, which is an ordinal,
            // case-sensitive match.
            if (string.IsNullOrEmpty(this.SearchText.Text))
            {
                this.OffsetList.ItemsSource = filelist;
            }
            else
            {
                string filterText = SearchText.Text;
                ObservableCollection<OffsetListInfo> newLogs = new ObservableCollection<OffsetListInfo>();
                foreach (var item in filelist)
                {
                    if (item.file_name.Contains(filterText))
                    {
                        newLogs.Add(item);
                    }
                }
                this.OffsetList.ItemsSource = newLogs;
            }
        }

        /// <summary>
        /// Re-opens nowXlsPath before looking at the selection. A read failure is reported as the
        /// file being in use, and nothing is written.
        /// </summary>
        private void SaveRemark(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(nowXlsPath))
            {
                MessageBox.Show("未打开表格", "错误");
                return;
            }
            NPOIHelper help = new NPOIHelper(nowXlsPath);
            try
            {
                help.ReadOnlydXml(false);
            }
            catch (Exception)
            {
                MessageBox.Show(nowXlsPath + " 被占用", "错误");
                return;
            }

            if (this.OffsetList.SelectedIndex < 0 || this.OffsetList.SelectedIndex > this.OffsetList.Items.Count - 1)
            {
                MessageBox.Show("未选择备注", "错误");
                return;
            }
            var outStr = RTBoutput.Text;
            // Every selected row gets the same RTBoutput text, both in its list item and in the
            // sheet cell at the item's FileIndex and DescIndex. WriteXml is called once, after all
            // cells are set.
            foreach (var selObj in this.OffsetList.SelectedItems)
            {
                var item = selObj as OffsetListInfo;
                item.FileDesc = outStr;
                help.setCellValue(item.FileIndex, item.DescIndex, outStr);
            }
            help.WriteXml();
            ShowMessageLable("保存成功");
        }

        /// <summary>
        /// Parses tag text of the form "&lt;text/FCOLOR=id&gt;" into preview paragraphs:
        /// "&gt;\&lt;" separates rows and "&gt;&lt;" separates pieces within a row. For example,
        /// "&lt;a/FCOLOR=250&gt;&lt;b/FCOLOR=251&gt;\&lt;c/FCOLOR=250&gt;" splits into rows
        /// "&lt;a/FCOLOR=250&gt;&lt;b/FCOLOR=251" and "c/FCOLOR=250&gt;", and the first row then
        /// splits into "&lt;a/FCOLOR=250" and "b/FCOLOR=251".
        /// </summary>
        private void ReadOutPutClick(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrWhiteSpace(RTBoutput.Text))
            {
                RTPreview0.Document.Blocks.Clear();
                return;
            }
            var sourceStr = RTBoutput.Text;
            RTPreview0.Document.Blocks.Clear();
            foreach (string oneRowStr in sourceStr.Split(new string[] { ">\\<" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Paragraph paragraph = new Paragraph();
                foreach (string str in oneRowStr.Split(new string[] { "><" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var outPutStr = str;

                    // Pieces shorter than two characters are dropped, which keeps the index checks
                    // below in range.
                    if (outPutStr.Length < 2)
                    {
                        continue;
                    }
                    // Only the first and last piece of a row still carry the '<' or '>' that the
                    // splits did not consume, so only those are trimmed here.
                    if (outPutStr[0] == '<') {
                        outPutStr = outPutStr.Substring(1, outPutStr.Length - 1);
                    }
                    if (outPutStr[outPutStr.Length - 1] == '>') {
                        outPutStr = outPutStr.Substring(0, outPutStr.Length - 1);
                    }
                    var tempArr = outPutStr.Split(new string[] { "/FCOLOR=" }, StringSplitOptions.RemoveEmptyEntries);
                    // A piece without text before and an id after exactly one "/FCOLOR=", such as
                    // plain untagged text, keeps its text in the preview's default colour.
                    if (tempArr.Length != 2)
                    {
                        paragraph.Inlines.Add(new Run(outPutStr));
                        continue;
                    }
                    Run nameRun = new Run(tempArr[0]);
                    // A non-numeric id keeps the text in the default colour. A numeric id missing
                    // from colorDic falls back to colour 0 inside GetUseColor.
                    if (int.TryParse(tempArr[1], out int id))
                    {
                        var brush = GetUseColor(id);
                        nameRun.Foreground = brush;
                    }
                    paragraph.Inlines.Add(nameRun);
                }
                RTPreview0.Document.Blocks.Add(paragraph);
            }
        }

        /// <summary>
        /// Formats the brush colour as lower-case "#rrggbb" without alpha, to match the nowColorDic
        /// keys. For example, R 255, G 0, B 128 gives "#ff0080". The brush must be a
        /// SolidColorBrush for the cast to succeed.
        /// </summary>
        string BrushToHex(System.Windows.Media.Brush brush)
        {
            SolidColorBrush bh = (SolidColorBrush)brush;
            var str = bh.Color.R.ToString("X2") + bh.Color.G.ToString("X2") + bh.Color.B.ToString("X2");
            return "#" + str.ToLower();
        }

        /// <summary>
        /// Reverses ReadOutPutClick. Each run's colour is mapped to an id, or "255" when the colour
        /// is not in nowColorDic, and neighbouring runs with the same id are merged into one tag.
        /// Paragraphs are joined with "\" (none after the last), so consecutive rows read
        /// "&gt;\&lt;" again.
        /// </summary>
        string GetShowFontStr()
        {
            string str = "";

            var orginHttpText = RTPreview0.Document;
            int index = 0;

            foreach (Block b in orginHttpText.Blocks)
            {

                string tempCodeKey = "";
                string tempStr = "";
                // Blocks that are not paragraphs and inlines that are not runs contribute no text.
                foreach (Inline inLin in (b as Paragraph)?.Inlines ?? Enumerable.Empty<Inline>())
                {
                    Run run = inLin as Run;
                    if (run == null)
                    {
                        continue;
                    }
                    var brush = run.Foreground;
                    var id = "255";
                    var colorHex = BrushToHex(brush);
                    if (nowColorDic.TryGetValue(colorHex, out string tempStr2))
                    {
                        id = tempStr2;
                    }

                    // A tag is emitted only when the id changes while text is pending. For
                    // example, runs "ab" and "c" with id 250 followed by "d" with id 251 emit
                    // "<abc/FCOLOR=250>", and "d" starts the next tag.
                    if (!string.IsNullOrEmpty(tempCodeKey) && !string.IsNullOrEmpty(tempStr) && tempCodeKey != id)
                    {
                        str += "<" + tempStr + "/FCOLOR=" + tempCodeKey + ">";
                        tempCodeKey = id;
                        tempStr = run.Text;
                    }
                    else
                    {
                        tempCodeKey = id;
                        tempStr += run.Text;
                    }
                }
                // Emits the paragraph's last pending tag. A paragraph without text adds only its
                // separator.
                if (!string.IsNullOrEmpty(tempCodeKey) && !string.IsNullOrEmpty(tempStr))
                {
                    str += "<" + tempStr + "/FCOLOR=" + tempCodeKey + ">";
                }
                if (++index != RTPreview0.Document.Blocks.Count)
                {
                    str += "\\";
                }
            }
            return str;
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            string text = RTBoutput.Text;
            // An empty output leaves the clipboard unchanged and shows no message.
            if (!string.IsNullOrEmpty(text))
            {
                System.Windows.Clipboard.SetText(text);
                ShowMessageLable("复制成功");
            }
        }

        /// <summary>
        /// Reads &lt;folder&gt;\Mir200\Envir\Data\&lt;xlsName&gt; into a new filelist. Each item
        /// keeps its sheet row number and column indexes, so SaveRemark can write back to the same
        /// cell.
        /// </summary>
        void OpenXls(string xlsName, int nameIndex, int descIndex)
        {

            filelist = new ObservableCollection<OffsetListInfo>();
            var xlsFilePath = System.IO.Path.Combine(this.textBox1.Text, "Mir200\\Envir\\Data", xlsName);
            // When the file is missing, the method returns before nowXlsPath and the list view are
            // touched.
            if (!File.Exists(xlsFilePath))
            {
                ShowMessageLable(xlsFilePath + "不存在");
                return;
            }
            // Cleared before reading and set only after the whole sheet has been read, so a failed
            // read leaves SaveRemark without a target.
            nowXlsPath = "";
            NPOIHelper help = new NPOIHelper(xlsFilePath);
            try
            {
                ISheet sheet = help.ReadOnlydXml(false);
                for (int row = 0; row <= sheet.LastRowNum; row++)
                {
                    IRow dataRow = sheet.GetRow(row);
                    // Reading stops at the first missing row or row without a first cell, even if
                    // more rows follow.
                    if (dataRow == null || dataRow.GetCell(0) == null)
                        break;
                    var firstCellStr = dataRow.GetCell(0).ToString();
                    // Rows whose first cell contains "//" or is not an integer are skipped, so
                    // only rows keyed by a numeric id are listed.
                    if (firstCellStr.Contains("//"))
                    {
                        continue;
                    }
                    if (!int.TryParse(firstCellStr, out int nowamgicId))
                    {
                        continue;
                    }
                    var valueStr = string.Empty;
                    var descValueStr = string.Empty;
                    var nameRow = dataRow.GetCell(nameIndex);
                    if (nameRow != null)
                    {
                        valueStr = nameRow.ToString();
                    }
                    var descRow = dataRow.GetCell(descIndex);
                    if (descRow != null)
                    {
                        descValueStr = descRow.ToString();
                    }
                    filelist.Add(new OffsetListInfo(row, valueStr, descValueStr, nameIndex, descIndex));
                }
                nowXlsPath = xlsFilePath;
            }
            catch (Exception)
            {
                // Any read error is reported as the file being in use. The list view keeps its
                // previous items in that case.
                MessageBox.Show(xlsFilePath + " 被占用", "错误");
                return;
            }
            changeColumnWidth();
            this.OffsetList.ItemsSource = filelist;
        }

        /// <summary>
        /// Shows the description of the row at SelectedIndex in RTBoutput and renders it into the
        /// preview. With several rows selected, SelectedIndex is the first one selected.
        /// </summary>
        private void item_change(object sender, SelectionChangedEventArgs e)
        {
            if (this.OffsetList.SelectedIndex < 0 || this.OffsetList.SelectedIndex > this.OffsetList.Items.Count - 1)
            {
                return;
            }
            //获取当前行数据
            var selIndex = this.OffsetList.Items[this.OffsetList.SelectedIndex];
            var item = selIndex as OffsetListInfo;
            RTBoutput.Text = item.FileDesc;
            ReadOutPutClick(null, null);
        }

        /// <summary>
        /// Looks up the palette string, falling back to entry 0 for unknown ids, and parses it with
        /// ColorTranslator.FromHtml, keeping only red, green and blue.
        /// </summary>
        private SolidColorBrush GetUseColor(int colorIndex)
        {
            string colorStr = string.Empty;
            if (!colorDic.TryGetValue(colorIndex, out colorStr)) {
                colorStr = colorDic[0];
            }
            var num = ColorTranslator.FromHtml(colorStr);
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(num.R, num.G, num.B));
        }

        /// <summary>
        /// Rebuilds RTBoutput from the preview's runs, so recolouring in the preview shows up as
        /// changed tag text.
        /// </summary>
        private void RTPChange(object sender, TextChangedEventArgs e)
        {
            if (!isRushText)
            {
                return;
            }
            RTBoutput.Text = GetShowFontStr();
        }

        /// <summary>
        /// Setting each column's Width to a number and then back to NaN makes an auto-sized column
        /// measure its current content again. Without this, columns keep the widths fitted to
        /// earlier rows.
        /// </summary>
        private void changeColumnWidth()
        {
            // 列宽自动调整
            GridView gv = (GridView)OffsetList.View;
            foreach (GridViewColumn gvc in gv.Columns)
            {
                if (double.IsNaN(gvc.Width))
                {
                    gvc.Width = gvc.ActualWidth;
                }
                gvc.Width = Double.NaN;
            }
        }

        /// <summary>
        /// Makes one copy of the hidden colorGrid template per palette entry, by saving it once
        /// with XamlWriter and parsing a fresh Grid from that text for each entry. Swatches are
        /// laid out 20 per row in 41 by 22 pixel cells; index 23 sits at left 3 × 41 = 123 and top
        /// 1 × 22 = 22.
        /// </summary>
        private void InitAllSelColor()
        {
            var str = System.Windows.Markup.XamlWriter.Save(colorGrid);
            colorGrid.Visibility = Visibility.Hidden;
            int nowIndex = 0;
            foreach (var item in colorDic) {
                var nowXindex = nowIndex % 20;
                var nowYindex = Math.Floor((double)(nowIndex / 20));
                Grid g = System.Windows.Markup.XamlReader.Parse(str) as Grid;
                g.Margin = new Thickness(nowXindex * 41, nowYindex * 22, 0, 0);
                // The palette id in Tag is what SelColorMouseLBD reads back on click.
                g.Tag = item.Key;
                g.Visibility = Visibility.Visible;
                g.MouseLeftButtonDown += new MouseButtonEventHandler(SelColorMouseLBD);
                addGrid.Children.Add(g);
                try
                {
                    var abds = ColorTranslator.FromHtml(item.Value);
                    var tempBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(abds.R, abds.G, abds.B));
                    g.Background = tempBrush;
                    // The template's first child must be a Label; it shows the id in a contrasting
                    // colour.
                    System.Windows.Controls.Label ltest = g.Children[0] as System.Windows.Controls.Label;
                    ltest.Content = item.Key;
                    byte R = GetColorByte(abds.R);
                    byte G = GetColorByte(abds.G);
                    byte B = GetColorByte(abds.B);
                    ltest.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(R, G, B));
                    // nowIndex advances only when the colour string parses. A failed entry stays
                    // added with the template's look, and the next swatch takes the same cell.
                    nowIndex++;
                } catch (Exception) {
                    continue;
                }
            }
        }

        /// <summary>
        /// Inverts a colour channel to get a contrasting label colour. Inverted values from 101 to
        /// 149 become 255, because an inverted mid value stays close to the original. For example,
        /// 0 gives 255, 200 gives 55, and 130 gives 125, which becomes 255.
        /// </summary>
        private byte GetColorByte(byte color)
        {
            byte tempColor = (byte)(255 - color);
            if (tempColor > 100 && tempColor < 150)
            {
                tempColor = 255;
            }
            return tempColor;
        }

        private void SelColorMouseLBD(object sender, MouseButtonEventArgs e)
        {
            int id = (int)((sender as Grid).Tag);

            var brush = GetUseColor(id);

            ChangeTextColor(brush);
        }

        /// <summary>
        /// Applies the colour to the current preview selection. An empty selection, or one whose
        /// text contains "IMG:" or "TEXIAO:", is left unchanged.
        /// </summary>
        private void ChangeTextColor(SolidColorBrush color)
        {
            var a = RTPreview0.Selection;
            if (a.IsEmpty)
            {
                return;
            }
            if (a.Text.Contains("IMG:") || a.Text.Contains("TEXIAO:"))
            {
                return;
            }
            a.ApplyPropertyValue(TextElement.ForegroundProperty, color);
        }
    }
}
