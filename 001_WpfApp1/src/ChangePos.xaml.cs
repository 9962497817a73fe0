/*
 * Collects x/y pairs from the text files in the chosen folder's "Pos" or "Placements" subfolder,
 * shifts each by fixed offsets and writes them as indented JSON to equip_offest.txt in that
 * folder. The folder path lives in textBox1: the constructor restores it through
 * Util.GetFolderPath, every edit saves it back, and the browse button fills it from a folder
 * dialog. After the export, ShowMessageLable fades a status panel in and starts a two-second
 * timer; its tick, HandleTime2, fades the panel out and hides it once that animation completes.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Text;
using System.ComponentModel;
using System.Drawing.Imaging;
using static WpfApp1.Util;
using System.Windows.Media.Animation;
using System.Data.OleDb;
using Newtonsoft.Json;

namespace WpfApp1
{
    /// <summary>
    /// ChangePos.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePos : Window
    {
        static readonly CancellationTokenSource cts = new CancellationTokenSource();
        CancellationToken token = cts.Token;

        private BackgroundWorker bgWorker = new BackgroundWorker();
        private BackgroundWorker tjWorker = new BackgroundWorker();

        private const string FolderName = "changePos";

        private System.Windows.Forms.Timer _timerGetTime2;

        public ChangePos()
        {
            this.InitializeComponent();

            this.Title += Util.GetWebsiteStr(); ;

            this.textBox1.Text = Util.GetFolderPath(FolderName, "input");

            // ShowMessageLable is the only place that starts this timer, and HandleTime2 stops it,
            // so each message gets one fade-out 2000 ms later.
            this._timerGetTime2 = new System.Windows.Forms.Timer();
            this._timerGetTime2.Tick += new EventHandler(this.HandleTime2);
            this._timerGetTime2.Interval = 2000;
        }

        /// <summary>
        /// On closing, cancels tjWorker if it is still running and shows Util.mainScene again when
        /// it is set.
        /// </summary>
        private void window_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.tjWorker.IsBusy)
            {
                this.tjWorker.CancelAsync();
            }
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }



        private void input_text_change(object sender, TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "input", this.textBox1.Text);
        }

        /// <summary>
        /// Opens a folder picker that starts at input_dir and returns the chosen path, or input_dir
        /// unchanged when the dialog is cancelled.
        /// </summary>
        public string GetButton_Click(string input_dir)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            dialog.Description = "请选择文件夹";

            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = input_dir;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                input_dir = dialog.SelectedPath;
            }
            return input_dir;
        }


        private void btnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            this.textBox1.Text = this.GetButton_Click(this.textBox1.Text);
        }

        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            mesShow.Visibility = Visibility.Hidden;
        }

        //线程执行完之后的动画处理
        public void HandleTime2(Object myObject, EventArgs myEventArgs)
        {
            // Stopping first makes the timer fire once per message rather than every two seconds.
            _timerGetTime2.Stop();

            DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            // Visibility becomes Hidden only after the 0.3 s fade-out ends, so the panel fades
            // instead of vanishing at once.
            da.Completed += new EventHandler(AnimationHeightCompleted);
            mesShow.BeginAnimation(Grid.OpacityProperty, da);
        }

        private void ShowMessageLable(string str)
        {
            MessageLable.Content = str;

            // Resetting opacity to zero makes the fade-in always start from fully transparent,
            // even if an earlier fade was still running.
            mesShow.Opacity = 0;
            mesShow.Visibility = Visibility.Visible;
            var da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            mesShow.BeginAnimation(Grid.OpacityProperty, da);

            // Stop then Start restarts the 2000 ms countdown, so a second message shown before the
            // first one faded stays up for a full two seconds.
            _timerGetTime2.Stop();
            _timerGetTime2.Start();
        }

        private void btnCommandClicked(object sender, RoutedEventArgs e)
        {
            Dictionary<string, Dictionary<string, int>> otherPosDic = new Dictionary<string, Dictionary<string, int>>();
            if (this.textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件夹！", "提示");
                return;
            }

            // Prefers a "Pos" subfolder and falls back to "Placements"; if neither exists, the
            // export stops with an error box.
            var posPath = Path.Combine(this.textBox1.Text, "Pos");
            if (!Directory.Exists(posPath))
            {
                posPath = Path.Combine(this.textBox1.Text, "Placements");
            }

            if (!Directory.Exists(posPath))
            {
                MessageBox.Show(posPath + "不存在!", "错误");
                return;
            }

            FileInfo[] dirInfo = new DirectoryInfo(posPath).GetFiles("*.*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo txtInfo in dirInfo.Where(s => s.FullName.ToLower().EndsWith(".txt")))
            {
                // Splitting on CRLF with empty entries removed ignores blank lines. A file whose
                // first two entries are not both integers is skipped without notice.
                string[] temArr = File.ReadAllText(txtInfo.FullName, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                int x;
                int y;
                if (temArr.Length >= 2 && int.TryParse(temArr[0], out x) && int.TryParse(temArr[1], out y))
                {
                    // Example: a file 000012.txt holding "10" and "-5" gives x = 10 + 0x4e = 88
                    // and y = -5 + 0x74 = 111, stored under the key "000012".
                    x += 0x4e;
                    y += 0x74;

                    Dictionary<string, int> onePos = new Dictionary<string, int>();
                    onePos.Add("x", x);
                    onePos.Add("y", y);

                    var framName = Path.GetFileNameWithoutExtension(txtInfo.FullName);
                    // The key is the file name without its extension, and Dictionary.Add throws if
                    // two files give the same key.
                    string name = String.Format("{0:D6}", framName);

                    otherPosDic.Add(name, onePos);


                }

            }

            string data = JsonConvert.SerializeObject(otherPosDic, Formatting.Indented);
            var fileJson = Path.Combine(this.textBox1.Text, "equip_offest.txt");
            // The old file is deleted first because FileMode.OpenOrCreate does not truncate, and a
            // shorter JSON text would otherwise leave stale bytes at the end.
            if (File.Exists(fileJson))
            {
                File.Delete(fileJson);
            }
            var fs2 = new FileStream(fileJson, FileMode.OpenOrCreate);
            StreamWriter sw2 = new StreamWriter(fs2);
            sw2.WriteLine(data);
            sw2.Close();
            fs2.Close();
            ShowMessageLable("导出完成");
        }


    }
}
