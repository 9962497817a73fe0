/*
 * Applies one arithmetic step to the numbers in multi-line text and shows the result in a second
 * editor. A click checks the input, reads the operand and separators and fills at most one filter
 * set. ChangeNum then walks the text line by line, ChangeOneNum rebuilds each line segment by
 * segment, and calcNum does the arithmetic and rounding, all reading the fields the click set. A
 * popup window can mirror the output, and closing this window opens the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using WpfApp1;
using System.ComponentModel;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;

namespace WpfApp1
{
    /// <summary>
    /// CalcEquipXls.xaml 的交互逻辑
    /// </summary>
    public partial class CalcEquipXls : Window
    {
        private const string FolderName = "CalcEquipXls";
        private System.Windows.Forms.Timer _timerGetTime2;
        private string symbol1;
        private string symbol2;
        private double calcToNum;
        /// <summary>
        /// Used as sets, so only the keys matter. Each click builds new ones and fills at most one,
        /// chosen by the checked radio button; an empty set applies no filter.
        /// </summary>
        private Dictionary<string, bool> selExList;
        private Dictionary<string, bool> selNoExList;
        private Dictionary<string, bool> selJobList;
        /// <summary>
        /// Reset to calcToNum on each click. In mode 2 ChangeNum adds calcToNum to it after each
        /// non-empty line, and in mode 3 it multiplies, so with 5 the lines get 5, 10, 15 or 5, 25,
        /// 125.
        /// </summary>
        private double dgNum; //递归计算值
        private Window showAttView;
        public CalcEquipXls()
        {
            this.InitializeComponent();
            this.Title += Util.GetWebsiteStr();
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            this.InitShowTimer();
        }
        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            this.mesShow.Visibility = Visibility.Hidden;
        }

        private void InitShowTimer()
        {//计时器
            this._timerGetTime2 = new System.Windows.Forms.Timer();
            this._timerGetTime2.Tick += new EventHandler(HandleTime2);
            this._timerGetTime2.Interval = 1500; //1.5s消失
        }

        /// <summary>
        /// Stopping the timer makes it fire once; the label then fades out over 0.3 s and
        /// AnimationHeightCompleted hides it.
        /// </summary>
        public void HandleTime2(object myObject, EventArgs myEventArgs)
        {
            this._timerGetTime2.Stop();
            DoubleAnimation sbHeight = new DoubleAnimation(1, 0,
            new Duration(TimeSpan.FromSeconds(0.3)));
            //添加动画完成事件处理程序
            sbHeight.Completed += this.AnimationHeightCompleted;
            mesShow.BeginAnimation(FrameworkElement.OpacityProperty, sbHeight);
        }
        /// <summary>
        /// Restarting the timer resets the 1.5 s countdown, so a message shown while another is
        /// visible stays for the full time.
        /// </summary>
        private void ShowMessageLable(string str)
        {
            this.MessageLable.Content = str;
            mesShow.Opacity = 0;
            mesShow.Visibility = Visibility.Visible;
            DoubleAnimation sbHeight = new DoubleAnimation(0, 1,
            new Duration(TimeSpan.FromSeconds(0.3)));
            mesShow.BeginAnimation(FrameworkElement.OpacityProperty, sbHeight);
            this._timerGetTime2.Stop();
            this._timerGetTime2.Start();
        }

        /// <summary>
        /// Centres a new main window over this one as it closes: with this window 800 wide at Left
        /// 100 and the new one 600 wide, the new Left is 100 + (800 - 600) / 2 = 200.
        /// </summary>
        private void Windows_close(object sender, CancelEventArgs e)
        {
            Window newWindow = new MainWindow();
            newWindow.Left = this.Left + (this.Width - newWindow.Width) / 2;
            newWindow.Top = this.Top + (this.Height - newWindow.Height) / 2;
            newWindow.Show();
        }

        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.textEditor.Text))
            {
                MessageBox.Show("输入为空!", "提示");
                return;
            }
            // The radio buttons are exclusive, so the else-if chain fills one set at most;
            // repeated keys collapse into one entry.
            selExList = new Dictionary<string, bool>();
            selNoExList = new Dictionary<string, bool>();
            selJobList = new Dictionary<string, bool>();
            if (rbSel2.IsChecked == true)
            {
                foreach (string s in TbUseEx.Text.Split('#'))
                {
                    selExList[s] = true;
                }
            }
            else if (rbSel3.IsChecked == true)
            {
                foreach (string s in TbNoEx.Text.Split('#'))
                {
                    selNoExList[s] = true;
                }
            }else if(rbSel4.IsChecked == true)
            {
                foreach (string s in TbJob.Text.Split('#'))
                {
                    selJobList[s] = true;
                }
            }
            double num;
            // Resetting dgNum here makes the progressive modes restart from the operand on every
            // run; a value that does not parse aborts before the text is touched.
            if(double.TryParse(TbNum.Text,out num))
            {
                calcToNum = num;
                dgNum = calcToNum;
            }
            else
            {
                MessageBox.Show("修改的值错误!", "提示");
                return;
            }
            symbol1 = TbSymbol1.Text;
            symbol2 = TbSymbol2.Text;
            if (string.IsNullOrEmpty(symbol1))
            {
                symbol1 = "|";
            }
            if (string.IsNullOrEmpty(symbol2))
            {
                symbol2 = "#";
            }
            this.ChangeNum();
        }

        /// <summary>
        /// Splits only on "\r\n" and rejoins with it. An empty line adds a bare break and leaves
        /// dgNum alone, so "a", "", "b" gives "a\r\n\r\nb". Each line is converted before dgNum
        /// advances, so all numbers on one line share one value.
        /// </summary>
        private void ChangeNum()
        {
            string str = "";
            bool hasAdd = false;
            foreach (var line in textEditor.Text.Split(new[] {"\r\n" }, StringSplitOptions.None))
            {
                if(string.IsNullOrEmpty(line))
                {
                    str += "\r\n";
                    continue;
                }
                string cv = ChangeOneNum(line);
                if (this.BcHead.SelectedIndex == 2) //带入的依次加递归计算值
                {
                    this.dgNum += this.calcToNum;
                }
                else if (this.BcHead.SelectedIndex == 3) //带入的依次乘递归计算值
                {
                    this.dgNum *= this.calcToNum;
                }
                if (hasAdd)
                {
                    str += "\r\n";
                }
                str += cv;
                hasAdd = true;
            }
            outEditor.Text = str;
        }

        /// <summary>
        /// The line is cut at symbol1, then each segment at symbol2, dropping empty pieces; the
        /// last piece is the value and the others are kept as written. With "|", "#" and add 5,
        /// "atk#hp#100|def#50" gives "atk#hp#105|def#55". A line that rebuilds to nothing, such as
        /// "||", comes back unchanged.
        /// </summary>
        private string ChangeOneNum(string value)
        {
            if (String.IsNullOrEmpty(this.symbol1))
            {//没有分隔符|
                if (Double.TryParse(value, out double num))
                {
                    return this.calcNum(num).ToString();
                }
            }
            else
            {
                var strs = value.Split(new[] { this.symbol1 }, StringSplitOptions.RemoveEmptyEntries);
                string symbRetMsg = string.Empty;
                if (string.IsNullOrEmpty(this.symbol2))
                {//没有分隔符|
                    foreach (var cs in strs)
                    {
                        if (!string.IsNullOrEmpty(symbRetMsg))
                        {
                            symbRetMsg = this.symbol1 + symbRetMsg;
                        }
                        if (double.TryParse(cs, out double vNum))
                        {
                            symbRetMsg += this.calcNum(vNum).ToString();
                        }
                    }
                }
                else
                {
                    foreach (var cs in strs)
                    {
                        if (!string.IsNullOrEmpty(symbRetMsg))
                        {
                            symbRetMsg = symbRetMsg + this.symbol1;
                        }
                        var subCs = cs.Split(new[] { this.symbol2 }, StringSplitOptions.RemoveEmptyEntries);
                        string symbs2 = string.Empty;
                        // A last piece that is not a number leaves vNum2 at 0, and calcNum then
                        // gets 0.
                        double.TryParse(subCs[subCs.Length - 1], out double vNum2); //后缀为数值

                        if (subCs.Length >= 2)
                        {
                            // For "atk#hp#100", ex is "hp", the key before the value, and ex2 is
                            // "atk"; the job set tests ex2, the other two sets test ex.
                            string ex = subCs[subCs.Length - 2]; //计算值前后缀
                            string ex2 = subCs[0];
                            int i = 0;
                            // A segment whose first piece is missing from an active job set is
                            // copied unchanged.
                            if (selJobList.Count > 0 && selJobList.TryGetValue(ex2,out bool isCalc) == false)
                            {
                                symbRetMsg = symbRetMsg + cs;
                                continue;
                            }
                            foreach (var s2 in subCs)
                            {
                                if (!string.IsNullOrEmpty(symbs2))
                                {
                                    symbs2 = symbs2 + this.symbol2;
                                }
                                // Only the value is recalculated: with a use set it is kept unless
                                // its key is listed, and with an exclude set it is kept when its
                                // key is listed.
                                if (i == subCs.Length - 1) //如果是计算值
                                {
                                    if (selExList.Count > 0 && selExList.TryGetValue(ex,out bool isCalc1) == false)
                                    {//如果不是计算值
                                        symbs2 = symbs2 + s2;
                                        continue;
                                    }
                                    if (selNoExList.Count > 0 && selNoExList.TryGetValue(ex,out bool isCalc2) == true)
                                    {//如果不是计算值
                                        symbs2 = symbs2 + s2;
                                        continue;
                                    }
                                    symbs2 = symbs2 + this.calcNum(vNum2).ToString();
                                }
                                else
                                {
                                    symbs2 = symbs2 + s2;
                                }
                                i++;
                            }
                            symbRetMsg = symbRetMsg + symbs2;
                        }
                        else
                        {//没有== 数值为计算值
                            // A segment without a key separator is recalculated with no filter
                            // applied: "100" plus 5 gives "105".
                            symbRetMsg += this.calcNum(vNum2).ToString();
                        }
                    }
                }
                if (!string.IsNullOrEmpty(symbRetMsg))
                {
                    return symbRetMsg;
                }
            }
            return value;
        }

        /// <summary>
        /// Modes 0 and 1 use the fixed operand, modes 2 and 3 the running dgNum, and any other
        /// index only rounds. In add mode with 2.4, the value 7.3 becomes 9.7, then 10 when
        /// rounding and 9 with Floor.
        /// </summary>
        private double calcNum(double num)
        {

            if (this.BcHead.SelectedIndex == 0) //加
            {
                num += this.calcToNum;
            }
            else if (this.BcHead.SelectedIndex == 1)//乘
            {
                num *= this.calcToNum;
            }
            else if (this.BcHead.SelectedIndex == 2) //带入的依次加递归计算值
            {
                num += this.dgNum;
            }
            else if (this.BcHead.SelectedIndex == 3) //带入的依次乘递归计算值
            {
                num *= this.dgNum;
            }
            // Math.Round here rounds halves away from zero, so 2.5 gives 3 and 3.5 gives 4. Floor goes
            // down, so -2.5 gives -3.
            if (this.CbConfig.SelectedIndex == 0)//四舍五入 
            {
                num = Math.Round(num, MidpointRounding.AwayFromZero);
            }
            else
            {//去尾法
                num = Math.Floor(num);
            }
            return num;
        }

        private void TbUseExTextChanged(object sender, TextChangedEventArgs e)
        {
            this.rbSel2.IsChecked = true;
        }

        private void TbNoExTextChanged(object sender, TextChangedEventArgs e)
        {
            this.rbSel3.IsChecked = true;
        }
        private void TbJobTextChanged(object sender, TextChangedEventArgs e)
        {
            this.rbSel4.IsChecked = true;
        }

        /// <summary>
        /// Closing any open popup first keeps at most one. The new popup's bottom lines up with
        /// this window's bottom, and its right edge sits 285 units past this window's right edge.
        /// </summary>
        private void ShowAttClicked(object sender, RoutedEventArgs e)
        {
            if(showAttView!=null)
            {
                showAttView.Close();
                this.showAttView = null;
            }
            this.showAttView = new ShowAtt(this.outEditor.Text);
            showAttView.Show();
            this.showAttView.Left = this.Left + this.ActualWidth - this.showAttView.Width + 285;
            this.showAttView.Top = this.Top + this.ActualHeight - this.showAttView.Height;
            this.SetWindowOwner(this.showAttView);
        }
        private void SetWindowOwner(Window newWindow)
        {
            WindowInteropHelper childHelper = new WindowInteropHelper(newWindow);
            WindowInteropHelper myHelper = new WindowInteropHelper(this);
            myHelper.Owner = IntPtr.Zero;
            childHelper.Owner = myHelper.Handle;
        }

        /// <summary>
        /// Pushes output changes to the popup only while it is open: a closed window has no
        /// presentation source, so FromVisual returns null.
        /// </summary>
        private void OutEditorTextChanged(object sender, EventArgs e)
        {
            if (showAttView != null && PresentationSource.FromVisual(showAttView) != null)
            {
                (this.showAttView as ShowAtt).RushTextList(outEditor.Text);
            }
        }
    }
}
