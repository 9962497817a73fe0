/*
 * Settings window that loads three folder paths, a key, a tool type and a show-mode flag from the
 * "SetPath" section of Util's store, and writes each one back as soon as the user changes it.
 * Browse buttons fill the path boxes through a folder dialog, and those edits are saved by the
 * text-changed handlers. The two type checkboxes act as a pair of exclusive options. UpdataLayer
 * turns that pair into "1" or "2", reports it through the owner's callback and saves it. Closing
 * the window runs the owner's close callback.
 */
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using System;
 

namespace WpfApp1 {
    /// <summary>
    /// Fixed pair of a line number and a message, set once in the constructor and exposed through
    /// read-only properties.
    /// </summary>
    public class TxtItemInfo {
        private readonly int line;

        private readonly string mes;

        public TxtItemInfo(int _line, string _mes) {
            line = _line;
            mes = _mes;
        }

        public int Line {
            get { return this.line; }
        }
        public string Mes {
            get { return this.mes; }
        }
    }

    public partial class SetPath : Window {
        private const string FolderName = "SetPath";
        public CloseSetDel closeSetFunc;
        public UpdateToolTypeDel UpdateToolTypeFunc { get; }
        public SetPath(UpdateToolTypeDel _UpdateToolTypeFunc, CloseSetDel _CloseSetFunc) {
            this.InitializeComponent();
            this.AddToolTip();

            Title += Util.GetWebsiteStr();
            this.textBox1.Text = Util.GetFolderPath(FolderName, "generalDev");
            this.textBox2.Text = Util.GetFolderPath(FolderName, "generalMirserver");
            this.textBox3.Text = Util.GetFolderPath(FolderName, "generalOut");
            this.tbKey.Text = Util.GetFolderPath(FolderName, "newKey");

            // Only a stored "2" changes the checkboxes, so a missing or unexpected value keeps
            // whatever state the markup gives them.
            if (Util.GetFolderPath(FolderName, "toolType") == "2")
            {
                this.cbType1.IsChecked = false;

                this.cbType2.IsChecked = true;
            }


            // Only "1" checks the box, which matches the "1"/"0" that CbTypeClick3 writes.
            if (Util.GetFolderPath(FolderName, "showMod") == "1")
            {
                this.cbType3.IsChecked = true;

 
            }


            // The callbacks are stored before UpdataLayer runs, so the owner learns the loaded
            // tool type as the window opens. If UpdataLayer ran first, the callback would still be
            // null and nothing would be reported.
            this.UpdateToolTypeFunc = _UpdateToolTypeFunc;
            this.closeSetFunc = _CloseSetFunc;
            UpdataLayer();
        }

        private void AddToolTip() {
            this.cbType3.ToolTip = "防止工具出现蓝屏";

           
        }
        private void Helpclick(object sender, EventArgs e) {
            System.Diagnostics.Process.Start("http://video-help.example:9999/shipin/zdyms.docx");
        }
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e) {
            var fbd = new System.Windows.Forms.FolderBrowserDialog { Description = "请选择文件夹", ShowNewFolderButton = true };

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                this.textBox1.Text = fbd.SelectedPath;
            }
        }

        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e) {
            var fbd = new System.Windows.Forms.FolderBrowserDialog { Description = "请选择文件夹", ShowNewFolderButton = true };

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                this.textBox2.Text = fbd.SelectedPath;
            }
        }

        private void BtnOpenFileClicked3(object sender, RoutedEventArgs e) {
            var fbd = new System.Windows.Forms.FolderBrowserDialog { Description = "请选择文件夹", ShowNewFolderButton = true };

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                this.textBox3.Text = fbd.SelectedPath;
            }
        }
        /// <summary>
        /// Tells the owner the window is closing without cancelling the close, and does nothing if
        /// no callback was given.
        /// </summary>
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e) {
            if (this.closeSetFunc != null) {
                this.closeSetFunc();
            }
        }
        /// <summary>
        /// Saves on every text change, so each keystroke or dialog choice is written right away.
        /// </summary>
        private void TextChanged1(object sender, TextChangedEventArgs e) {
            Util.SaveFolderPath(FolderName, "generalDev", this.textBox1.Text);
        }

        private void TextChanged2(object sender, TextChangedEventArgs e) {
            Util.SaveFolderPath(FolderName, "generalMirserver", this.textBox2.Text);
        }
        
        private void TextChanged3(object sender, TextChangedEventArgs e) {
            Util.SaveFolderPath(FolderName, "generalOut", this.textBox3.Text);
        }
        private void TextChanged4(object sender, TextChangedEventArgs e) {
            Util.SaveFolderPath(FolderName, "newKey", this.tbKey.Text);
        }
        /// <summary>
        /// Keeps cbType1 and cbType2 opposite. Because IsChecked is nullable, "!= true" treats null
        /// as unchecked. For example, unchecking cbType1 checks cbType2, and UpdataLayer then
        /// reports "2". If the other box is still null, the method returns before anything is
        /// changed or saved.
        /// </summary>
        private void CbTypeClick1(object sender, RoutedEventArgs e) {
            if (this.cbType2 == null) {
                return;
            }

            this.cbType2.IsChecked = this.cbType1.IsChecked != true;
            UpdataLayer();
        }
        private void CbTypeClick2(object sender, RoutedEventArgs e) {
            if (this.cbType1 == null) {
                return;
            }

            this.cbType1.IsChecked = this.cbType2.IsChecked != true;
            UpdataLayer();
        }

        private void CbTypeClick3(object sender, RoutedEventArgs e) {
             Util.SaveFolderPath(FolderName, "showMod", this.cbType3.IsChecked == true ? "1" : "0");
        }

        /// <summary>
        /// Tool type "1" is the default, and only a checked cbType2 gives "2". The owner is
        /// notified before the value is saved.
        /// </summary>
        private void UpdataLayer()
        {
            string toolType = "1";
            if (this.cbType2.IsChecked == true){
                toolType = "2";
            }
            if (this.UpdateToolTypeFunc != null) {
                this.UpdateToolTypeFunc(toolType);
            }

            Util.SaveFolderPath(FolderName, "toolType", toolType);
        }

    }
}
