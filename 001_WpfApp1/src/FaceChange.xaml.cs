/*
 * Turns the script typed into the input editor into lines of pipe-delimited tag markup and shows
 * them in the output editor. Each build handler writes a fixed header and then cuts every
 * non-comment input line into tokens with InitAllStr, which collects them in splitStrList.
 * GetCString then walks all tokens in order, keeping a pen position that starts at (32,60). At
 * that position it emits Text, Button, ITEMBOX, ItemShow or Effect tags, with GetTips and GetEvent
 * splitting tooltip and link suffixes off a tag body. The other handlers copy the result or switch
 * back to the main window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using WpfApp1.tools;
using ICSharpCode.AvalonEdit;

namespace WpfApp1
{
	public partial class FaceChange : Window
    {
        private const string FolderName = "ShiftText";
        List<FontMes> showFontList = new List<FontMes>();
        List<FontMes> lsFontList0 = new List<FontMes>();
        List<FontMes> lsFontList1 = new List<FontMes>();
        List<FontMes> lsFontList2 = new List<FontMes>();
        List<string> otherStrList = new List<string>();
        string layerIndex = "0";
        string defColor = "255";
        NPOIHelper excelHelper;
        Window colorView;
        Window colorView2;
        Dictionary<int, string> colorDic;
        Dictionary<int, int> nowColorDic;
        int nowX = 32;
        int nowY = 60;
        string showHeadStr;
        /// <summary>
        /// Shared token buffer: InitAllStr appends to it and GetCString reads it. Each build
        /// handler replaces it with a new list before tokenizing, so tokens from an earlier click
        /// never leak into the next output. It is null until the first build click.
        /// </summary>
        List<string> splitStrList;

        public FaceChange()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
            nowColorDic = new Dictionary<int, int>();
        }


        /// <summary>
        /// Opens a new MainWindow instance rather than reusing one, and only hides this window, so
        /// it stays alive for later use.
        /// </summary>
        private void back_event(object sender, RoutedEventArgs e)
        {
            MainWindow m = new MainWindow();
            m.Show();
            this.Hide();
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            string tempStr = outEditor.Text;
            // An empty output leaves the clipboard as it was.
            if (!string.IsNullOrEmpty(tempStr))
            {
                Clipboard.SetText(tempStr);
            }
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this window brings back the stored main scene, if one has been set.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        /// <summary>
        /// The large-dialog build: its header is a background image, an exit layout and an exit
        /// button; the tokenizing and generation below are the same as in BtnLittleClicked.
        /// </summary>
        private void BtnBigClicked(object sender, RoutedEventArgs e)
        {
            splitStrList = new List<string>();
            string cStr = string.Empty;
            string qian = "<Img|x=0.0|y=0.0|width=750|height=395|scale9r=50|scale9l=50|scale9t=50|img=public/1900000610.png|reset=1|move=0|bg=1|scale9b=50>\n<Layout|x=712.0|y=0.0|width=80|height=80|link=@exit>\n<Button|x=740.0|y=10.0|nimg=public/1900000510.png|pimg=public/1900000511.png|link=@exit>\r\n";
            cStr += qian;
            string str = inEditor.Text;
            // Only CRLF separates lines and empty lines are dropped, so a lone LF stays inside one
            // line and goes into a token.
            string[] split = str.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in split)
            {
                if (s.Length <= 0)
                {
                    continue;
                }
                // Lines whose first character is ';' are comments and produce no output.
                if (s[0].ToString() == ";")
                {
                    continue;
                }
                string s1 = disposeStr(s);
                InitAllStr(s1);
            }
            // If the size box does not parse, GetCString returns an empty string and the output
            // holds only the header.
            cStr += GetCString();
            outEditor.Text = cStr;
        }

        /// <summary>
        /// The small-dialog build: identical to BtnBigClicked except for its smaller background and
        /// the close button placement in the header.
        /// </summary>
        private void BtnLittleClicked(object sender, RoutedEventArgs e)
        {
            splitStrList = new List<string>();
            string cStr = string.Empty;
            string qian = "<Img|width=620|height=300|img=public/bg_npc_01.png|bg=1|scale9r=10|scale9t=10|scale9b=10|reset=1|scale9l=10|move=0>\n<Layout|x=597|y=3|width=80|height=80|link=@exit>\n<Button|x=619|y=2.0|nimg=public/1900000510.png|pimg=public/1900000511.png|link=@exit>\r\n";
            cStr += qian;
            string str = inEditor.Text;
            string[] split = str.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in split)
            {
                if (s.Length <= 0)
                {
                    continue;
                }
                if (s[0].ToString() == ";")
                {
                    continue;
                }
                string s1 = disposeStr(s);
                InitAllStr(s1);
            }
            cStr += GetCString();
            outEditor.Text = cStr;
        }

        /// <summary>
        /// Returns the line unchanged; both build handlers pass every line through it before
        /// tokenizing.
        /// </summary>
        private string disposeStr(string cStr)
        {
            return cStr;
        }

        /// <summary>
        /// Cuts a line into tokens and appends them to splitStrList. Each token is one of three
        /// kinds: text before a delimiter or up to the line end, a single backslash, or a run from
        /// '{' to '}' or from '&lt;' to '&gt;' with both ends kept. The rest of the line is handled
        /// by recursion, one level per token.
        /// </summary>
        private void InitAllStr(string cStr)
        {
            string symbolStr = string.Empty;
            int symbolIndex = 0;
            // The nearest of three delimiters wins: '{', a single backslash, or a '<' not followed
            // by '$'. A missing one is given position 10000, so it loses to any real match.
            Match match = new Regex("{", RegexOptions.IgnoreCase).Match(cStr);
            Match match2 = new Regex(@"\\", RegexOptions.IgnoreCase).Match(cStr);
            Match match3 = new Regex(@"(<)[^$]", RegexOptions.IgnoreCase).Match(cStr);
            // When the first '<' is not at index 0, the search is redone requiring a character
            // other than ':' before the '<'. Example "a:<b>c<d>": the first '<' is at 2, after
            // ':', so the '<' at 6 is chosen and "a:<b>c" becomes one plain token, followed by
            // "<d>".
            if (match3.Groups[1].Index != 0)
            {
                match3 = new Regex(@"[^:](<)[^$]", RegexOptions.IgnoreCase).Match(cStr);
            }
            int startOne = string.IsNullOrEmpty(match.Value) ? 10000 : match.Index;
            int startThree = string.IsNullOrEmpty(match2.Value) ? 10000 : match2.Index;
            int startFour = string.IsNullOrEmpty(match3.Groups[1].Value) ? 10000 : match3.Groups[1].Index;
            // The three positions belong to different characters, so they can only tie when all
            // are 10000, which falls into the no-delimiter branch.
            if (startOne < startThree && startOne < startFour)
            {
                symbolStr = match.Value;
                symbolIndex = match.Index;
            }
            else if (startThree < startOne && startThree < startFour)
            {
                symbolStr = match2.Value;
                symbolIndex = match2.Index;
            }
            else if (startFour < startThree && startFour < startOne)
            {
                symbolStr = match3.Groups[1].Value;
                symbolIndex = match3.Groups[1].Index;
            }
            else
            {
                // No delimiter: the whole rest of the line is one plain token.
                splitStrList.Add(cStr);
                return;
            }
            if (string.IsNullOrEmpty(symbolStr))
            {
                splitStrList.Add(cStr);
                return;
            }
            // Text before the delimiter becomes its own token unless it is only whitespace.
            string nextItem = cStr.Substring(0, symbolIndex);
            if (!string.IsNullOrWhiteSpace(nextItem))
            {
                splitStrList.Add(nextItem);
            }
            string symbolStr2 = string.Empty;
            int lastIndex = 0;
            if (symbolStr == "{")
            {
                // The closing '}' is searched from the '{' onward.
                Match match4 = new Regex("}", RegexOptions.IgnoreCase).Match(cStr, symbolIndex);
                symbolStr2 = match4.Value;
                lastIndex = match4.Index;
            }
            else if (symbolStr == "<")
            {
                string head = cStr.Substring(symbolIndex);
                // The '>' is searched from the '<' onward. Only if none follows is the first '>'
                // anywhere in the line taken; it then stands before the '<', which counts as
                // unclosed.
                Match match5 = new Regex(">", RegexOptions.IgnoreCase).Match(head);
                symbolStr2 = match5.Value;
                lastIndex = match5.Index + symbolIndex;
                if (string.IsNullOrEmpty(symbolStr2))
                {
                    Match match6 = new Regex(">", RegexOptions.IgnoreCase).Match(cStr);
                    symbolStr2 = match6.Value;
                    lastIndex = match6.Index;
                }
            }
            else if (symbolStr == "\\")
            {
                // A backslash token is that one character, so the range below has length 1 and
                // tokenizing resumes just after it.
                symbolStr2 = symbolStr;
                lastIndex = symbolIndex;
            }
            else
            {
                return;
            }
            // A delimiter with no closing one after it is skipped, and the text after it is
            // tokenized.
            int nextIndex = symbolIndex + 1;
            if (!string.IsNullOrEmpty(symbolStr2) && lastIndex >= symbolIndex)
            {
                string nextStr = cStr.Substring(symbolIndex, lastIndex - symbolIndex + 1);
                nextIndex = lastIndex + 1;
                if (!string.IsNullOrWhiteSpace(nextStr))
                {
                    splitStrList.Add(nextStr);
                }
            }
            // Recursion stops once the remainder is empty or whitespace; trailing spaces after a
            // closing delimiter are therefore dropped.
            string nextStr3 = cStr.Substring(nextIndex);
            if (!string.IsNullOrWhiteSpace(nextStr3))
            {
                InitAllStr(nextStr3);
            }
        }

        /// <summary>
        /// Builds one tag line per token. xx is the running left edge and yy the row. Each emitted
        /// element advances xx by its width, usually GetStringLen of its text, and a backslash
        /// token starts a new row.
        /// </summary>
        private string GetCString()
        {
            string s = string.Empty;
            int xx = 32;
            int yy = 60;
            string ss = TBsize1.Text;
            // The size text is validated once and then inserted verbatim as the size attribute of
            // text and button tags.
            if (!int.TryParse(ss, out int size))
            {
                MessageBox.Show("文字大小输入错误", "错误");
                return string.Empty;
            }
            foreach (string s1 in splitStrList)
            {
                if (s1 == "\\")
                {
                    // A backslash acts as a line break: the row moves down 20 and x returns to the
                    // left margin 32.
                    yy += 20;
                    xx = 32;
                    continue;
                }
                if (s1[0].ToString() == "{")//{string/COLOR=color}
                {
                    // The braces are stripped and the body split on /FCOLOR= in either case.
                    // "{Hello/FCOLOR=250}" gives text "Hello" in color 250 and moves x by 5 bytes
                    // × 11 = 55. A body without a color or with blank text emits nothing.
                    string[] ss2 = s1.Substring(1, s1.Length - 2).Split(new string[] { "/FCOLOR=", "/fcolor=" }, StringSplitOptions.RemoveEmptyEntries);
                    if(ss2.Length > 1 && !string.IsNullOrWhiteSpace(ss2[0]))
                    {
                        s += string.Format("<Text|a=0|x={0}|y={1}|tipsx=10|tipsy=80|color={2}|size={3}|text={4}>\r\n", xx, yy, ss2[1], ss, ss2[0]);
                        xx += GetStringLen(ss2[0]);
                    }
                    continue;
                }
                if (s1[0].ToString() == "<")//<string\\<Img:PUBLIC/1900000521.png/@exit\\Itembox:1-1-255\\ItemShow:1-1-255\\|PlayImg:PUBLIC/1900000511.png/@exit\\PlayImgEx:ui20030.wmimages:1060:7509:68/@exit>
                {
                    // A '<' followed by '$' is never split off by InitAllStr, so a token starting
                    // with '<' always has another character here; such text instead stays inside a
                    // plain token.
                    if (s1[1].ToString() != "$")//屏蔽3166里的<N操作
                    {
                        // Strips the surrounding '<' and '>'. The checks below run in order and
                        // the first match wins, so order matters.
                        string str = s1.Substring(1, s1.Length - 2);
                        if (string.IsNullOrWhiteSpace(str))
                        {
                            continue;
                        }
                        // Item boxes have a fixed width, and x moves by 55 regardless of content;
                        // only a tooltip from GetTips is carried over.
                        if (str.Contains("Itembox:") || str.Contains("itembox:".ToUpper()) || str.Contains("itembox:".ToLower()))
                        {
                            List<string> ssTip = GetTips(str);
                            string strTip = string.Empty;
                            if (!string.IsNullOrEmpty(ssTip[1]))
                            {
                                strTip = "|tips=" + ssTip[1];
                            }
                            s += string.Format("<ITEMBOX|x={0}|y={1}|width=55|height=55|boxindex=1|stdmode=5{2}|tipsx=1|tipsy=65|img=public/1900000651_3.png>\r\n", xx, yy, strTip);
                            xx += 55;
                            continue;
                        }
                        // This check comes before the PlayImg and Img checks. Because "PlayImgEx:"
                        // contains "ImgEx:", PlayImgEx bodies are handled here and never reach the
                        // next branch.
                        if (str.Contains("ImgEx:") || str.Contains("ImgEx:".ToUpper()) || str.Contains("ImgEx:".ToLower()))
                        {
                            List<string> ss3 = GetEvent(str);
                            string strLink = string.Empty;
                            if (!string.IsNullOrEmpty(ss3[1]))
                            {
                                strLink = "|link=" + ss3[1];
                            }
                            List<string> ss4 = GetTips(ss3[0]);
                            string strTip = string.Empty;
                            if (!string.IsNullOrEmpty(ss4[1]))
                            {
                                strTip = "|tips=" + ss4[1];
                            }
                            s += string.Format("<Button|a=0|x={0}|y={1}{2}|tipsx=10|tipsy=80|nimg=PUBLIC/1900000612.png|color=249|pimg=PUBLIC/1900000611.png|size={3}{4}>\r\n", xx, yy, strTip, ss, strLink);
                            xx += 55;
                            continue;
                        }
                        // Reached by "PlayImg:" bodies. Only the tenth ':'-separated piece of the
                        // body, when present, becomes the button caption.
                        if (str.Contains("PlayImg:") || str.Contains("PlayImgEx:") || str.Contains("PlayImg:".ToUpper()) || str.Contains("PlayImgEx:".ToUpper()) || str.Contains("PlayImg:".ToLower()) || str.Contains("PlayImgEx:".ToLower()))
                        {
                            List<string> ss3 = GetEvent(str);
                            string strLink = string.Empty;
                            if (!string.IsNullOrEmpty(ss3[1]))
                            {
                                strLink = "|link=" + ss3[1];
                            }
                            List<string> ss4 = GetTips(ss3[0]);
                            string strTip = string.Empty;
                            if (!string.IsNullOrEmpty(ss4[1]))
                            {
                                strTip = "|tips=" + ss4[1];
                            }
                            string strText = string.Empty;
                            string[] ss5 = str.Split(new string[] { @":" }, StringSplitOptions.RemoveEmptyEntries);
                            if (ss5.Length > 9)
                            {
                                strText = "|text=" + ss5[9];
                            }
                            s += string.Format("<Button|a=0|x={0}|y={1}{2}|tipsx=10|tipsy=80|nimg=PUBLIC/1900000612.png|pimg=PUBLIC/1900000611.png|color=249|size={3}{4}{5}>\r\n", xx, yy, strTip, ss, strText, strLink);
                            xx += GetStringLen(strText);
                            continue;
                        }
                        // Reached by plain "Img:" bodies. The caption is the link without its '@',
                        // so "Img:a.png/@buy" gets link "@buy" and text "buy". The width is
                        // measured on the whole "|text=buy" fragment, 9 bytes × 11 = 99.
                        if (str.Contains("Img:") || str.Contains("ImgEx:") || str.Contains("Img:".ToUpper()) || str.Contains("ImgEx:".ToUpper()) || str.Contains("Img:".ToLower()) || str.Contains("ImgEx:".ToLower()))
                        {
                            List<string> ss34 = GetEvent(str);
                            string strLink = string.Empty;
                            if (!string.IsNullOrEmpty(ss34[1]))
                            {
                                strLink = "|link=" + ss34[1];
                            }
                            List<string> ss44 = GetTips(ss34[0]);
                            string strTip2 = string.Empty;
                            if (!string.IsNullOrEmpty(ss44[1]))
                            {
                                strTip2 = "|tips=" + ss44[1];
                            }
                            string strText = string.Empty;
                            if (!string.IsNullOrEmpty(ss34[1]))
                            {
                                strText = "|text=" + ss34[1].Substring(1);
                            }
                            s += string.Format("<Button|a=0|x={0}|y={1}{2}|tipsx=10|tipsy=80|nimg=PUBLIC/1900000612.png|pimg=PUBLIC/1900000611.png|color=249|size={3}{4}{5}>\r\n", xx, yy, strTip2, ss, strText, strLink);
                            xx += GetStringLen(strText);
                            continue;
                        }
                        // Item shows use a fixed 70-pixel cell and fixed item attributes; only
                        // tooltip and link come from the body.
                        if (str.Contains("ItemShow:") || str.Contains("ItemShow:".ToUpper()) || str.Contains("ItemShow:".ToLower()))//ItemShow|x=20|y=20|width=20|height=20|itemid=20000|itemcount=9999|showtips=1|color=250|bgtype=1|VIEWRANK=1|DURASTATE=1
                        {
                            List<string> ss3 = GetEvent(str);
                            string strLink = string.Empty;
                            if (!string.IsNullOrEmpty(ss3[1]))
                            {
                                strLink = "|link=" + ss3[1];
                            }
                            List<string> ss4 = GetTips(ss3[0]);
                            string strTip = string.Empty;
                            if (!string.IsNullOrEmpty(ss4[1]))
                            {
                                strTip = "|tips=" + ss4[1];
                            }
                            s += string.Format("<ItemShow|x={0}|y={1}{2}|width=70|height=70|itemid=20000|itemcount=99|showtips=1|color=250|bgtype=1{3}>\r\n", xx, yy, strTip, strLink);
                            xx += 70;
                            continue;
                        }
                        // Text here is the piece after the first ':' only, so a second colon cuts
                        // it short. Width uses 22 per character instead of GetStringLen, so
                        // "text:abc" advances x by 66.
                        if (str.Contains("text:") || str.Contains("text:".ToUpper()))//text:中文
                        {
                            string[] ssText = str.Split(new string[] { @":" }, StringSplitOptions.RemoveEmptyEntries);
                            string tempStr = string.Empty;
                            if(ssText.Length > 1)
                            {
                                tempStr = ssText[1];
                            }
                            s += string.Format("<Text|a=0|x={0}|y={1}|tipsx=10|tipsy=80|color=255|size={2}|text={3}>\r\n", xx, yy, ss, tempStr);
                            xx += tempStr.Length * 22;
                            continue;
                        }
                        // Effect tags use fixed effect attributes and do not advance x, so the
                        // next element overlaps them.
                        if (str.Contains("Effect:") || str.Contains("Effect:".ToUpper()))//<Effect:{effectid}/effecttype{effecttype}/scale{scale}/speed{speed}>
                        {
                            s += string.Format("<Effect|effectid=7223|effecttype=0|scale=1|speed=1|x={0}|y={1}>\r\n", xx, yy);
                            continue;
                        }
                        if (str.Contains("/fcolor=") || str.Contains("/FCOLOR="))//<COLOR/FCOLOR=255>
                        {
                            string[] ssColor = str.Split(new string[] { "/fcolor=", "/FCOLOR=" }, StringSplitOptions.RemoveEmptyEntries);
                            if (ssColor.Length > 1)
                            {
                                s += string.Format("<Text|a=0|x={0}|y={1}|tipsx=10|tipsy=80|color={2}|size={3}|text={4}>\r\n", xx, yy, ssColor[1], ss, ssColor[0]);
                                xx += GetStringLen(ssColor[0]);
                            }
                            continue;
                        }
                        if (str.Contains("/scolor=") || str.Contains("/scolor=".ToUpper()))//<COLOR/COLOR=255>
                        {
                            // Unlike the /FCOLOR= branch, the text part may carry a '|' tooltip
                            // that GetTips turns into markup. The tips attribute is written even
                            // when that tooltip is empty.
                            string[] ssColor = str.Split(new string[] { "/scolor=", "/scolor=".ToUpper() }, StringSplitOptions.RemoveEmptyEntries);
                            if (ssColor.Length > 1 && !string.IsNullOrWhiteSpace(ssColor[0]))
                            {
                                List<string> ss1 = GetTips(ssColor[0]);
                                s += string.Format("<Text|a=0|x={0}|y={1}|tips={2}|tipsx=10|tipsy=80|color={3}|size={4}|text={5}>\r\n", xx, yy, ss1[1], ssColor[1], ss, ss1[0]);
                                xx += GetStringLen(ss1[0]);
                            }
                            continue;
                        }
                        if (str.Contains("/AUTOCOLOR=") || str.Contains("/AUTOCOLOR=".ToLower()))//<COLOR/AUTOCOLOR=249>
                        {
                            string[] ssColor = str.Split(new string[] { "/AUTOCOLOR=", "/AUTOCOLOR=".ToLower() }, StringSplitOptions.RemoveEmptyEntries);
                            if (ssColor.Length > 1 && !string.IsNullOrWhiteSpace(ssColor[0]))
                            {
                                List<string> ss1 = GetTips(ssColor[0]);
                                s += string.Format("<Text|a=0|x={0}|y={1}|tips={2}|tipsx=10|tipsy=80|color={3}|size={4}|text={5}>\r\n", xx, yy, ss1[1], ssColor[1], ss, ss1[0]);
                                xx += GetStringLen(ss1[0]);
                            }
                            continue;
                        }
                        // A link with caption: "Buy/@shop" gives text "Buy" with link "@shop" in
                        // color 251. The presence of "/@" guarantees the split below has at least
                        // two parts.
                        if(str.Contains("/@"))//</@exit>
                        {
                            // The part before the first '/' is the caption, empty in
                            // "</@exit>", and the part after it is the link.
                            string[] ssLink = str.Split(new string[] { "/" }, StringSplitOptions.None);
                            string strLink = string.Empty;
                            if (!string.IsNullOrEmpty(ssLink[1]))
                            {
                                strLink = "|link=" + ssLink[1];
                            }
                            s += string.Format("<Text|a=0|x={0}|y={1}|tipsx=10|tipsy=80|color=251|size={2}|text={3}{4}>\r\n", xx, yy, ss, ssLink[0], strLink);
                            xx += GetStringLen(ssLink[0]);
                            continue;
                        }
                        // Any other '<...>' body produces no output and does not move x.
                        continue;
                    }
                }
                //普通string
                s += string.Format("<Text|a=0|x={0}|y={1}|tipsx=10|tipsy=80|color=255|size={2}|text={3}>\r\n", xx, yy, ss, s1);
                xx += GetStringLen(s1);
            }
            return s;
        }

        /// <summary>
        /// Splits "text|tips" and rewrites the tips into colored segments. Each '^'-separated piece
        /// "c#t" becomes "{t/FCOLOR=c}", and a piece without '#' gets color 255. Example
        /// "Sword|250#Sharp^Heavy" gives ["Sword", "{Sharp/FCOLOR=250}^{Heavy/FCOLOR=255}"]. Text
        /// after a second '|' is ignored.
        /// </summary>
        private List<string> GetTips(string str)//转换tips
        {
            List<string> nextStr = new List<string>();
            string[] ss1 = str.Split(new string[] { @"|" }, StringSplitOptions.RemoveEmptyEntries);
            if (ss1.Length > 1)
            {
                string tempStr = string.Empty;
                string[] tempArray = ss1[1].Split(new string[] { @"^" }, StringSplitOptions.RemoveEmptyEntries);//3^2#5磨损度
                int j = 0;
                foreach (string ss in tempArray)
                {
                    if (j != 0)
                    {
                        tempStr += "^";
                    }
                    string[] colorArray = ss.Split(new string[] { @"#" }, StringSplitOptions.RemoveEmptyEntries);//5磨损度
                    if (colorArray.Length > 1)
                    {
                        tempStr += "{" + colorArray[1] + "/FCOLOR=" + colorArray[0] + "}";
                    }
                    else
                    {
                        tempStr += "{" + ss + "/FCOLOR=255}";
                    }
                    j++;
                }
                // The result always has two entries, the second empty when there is no tooltip, so
                // callers can read index 1 without a length check.
                nextStr.Add(ss1[0]);
                nextStr.Add(tempStr);
            }
            else
            {
                nextStr.Add(str);
                nextStr.Add(string.Empty);
            }
            return nextStr;
        }

        private List<string> GetEvent(string str)//去除事件
        {
            List<string> nextStr = new List<string>();
            string[] ss1 = str.Split(new string[] { @"/@" }, StringSplitOptions.RemoveEmptyEntries);
            if (ss1.Length > 1)
            {
                nextStr.Add(ss1[0]);
                nextStr.Add("@" + ss1[1]);
            }
            else
            {
                nextStr.Add(str);
                nextStr.Add(string.Empty);
            }
            return nextStr;
        }

        private int GetStringLen(string str)
        {
            // Width is the Encoding.Default byte count of the trimmed text times 11. "abc"
            // measures 3 × 11 = 33, and characters that encode to more bytes are counted wider.
            return Encoding.Default.GetByteCount(str.Trim()) * 11;//转换字符数量
        }
    }
}
