/*
 * Reduces every .txt file under a chosen folder and its subfolders to one number per line,
 * rewriting each file in place. The folder path is read from and saved back to Util's stored
 * settings under this window's key. Lines starting with ';' are dropped. Otherwise a line keeps
 * its first negative number if it has one, or else its first run of digits. Lines with no digits
 * disappear. Closing the window shows Util.mainScene again when it is set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace WpfApp1
{
    // ChangePosFile.xaml 的交互逻辑
    public partial class ChangePosFile : Window
    {
        /// <summary>
        /// Key under which Util stores this window's folder path, paired with "input" in both the
        /// load and the save call.
        /// </summary>
        private const string FolderName = "ChangePosFile";
        private string inPath;
        public ChangePosFile()
        {
            InitializeComponent();
            Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
        }
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            var picDialog = new FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };

            if (picDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = picDialog.SelectedPath;
            }
        }
        /// <summary>
        /// A true state hides the start button and shows the progress bar and the "0%" label, both
        /// reset. A false state reverses this.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
                progressBar1.Visibility = Visibility.Visible;
                progressBar1.Value = 0;
                LabelProgress.Visibility = Visibility.Visible;
                LabelProgress.Content = "0%";
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
                progressBar1.Visibility = Visibility.Hidden;
                LabelProgress.Visibility = Visibility.Hidden;
            }
        }
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }
        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            // Only an empty box is caught here. A path that does not exist reaches GetFiles below,
            // which throws, and the catch shows the exception message.
            if(textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件！");
                return;
            }
            SaveVersions();
            inPath = textBox1.Text;
            string[] found;
            try
            {
                // AllDirectories also returns files in nested subfolders. Any failure, such as a
                // missing folder or denied access, stops the run before any file is touched.
                found = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // ToLower lets "A.TXT" match as well as "a.txt".
            var files = found
                .Where(s => s.ToLower().EndsWith(".txt"));
            foreach(string txtPath in files)
            {
                // The whole file is read before FileMode.Create truncates it, so the same path is
                // rewritten in place. CRLF or LF splits lines, and blank lines are dropped, so s[0]
                // below never sees an empty string.
                string[] allLines = File.ReadAllText(txtPath, Encoding.Default).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                using (FileStream fs = new FileStream(txtPath, FileMode.Create))
                {
                    StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                    foreach (string s in allLines)
                    {
                        // Only the very first character is tested, so " ;note" with a leading
                        // space is not skipped and goes through the number search.
                        if(s[0].ToString() == ";")
                        {
                            continue;
                        }
                        // The negative search runs over the whole line first, so it beats an
                        // earlier positive number. For "x 12 -34" the line written is "-34", not
                        // "12".
                        string s2 = new Regex(@"(-\d+)", RegexOptions.IgnoreCase).Match(s).Groups[1].Value;
                        if (!string.IsNullOrEmpty(s2))
                        {
                            sw.WriteLine(s2);
                        }
                        else
                        {
                            // Fallback when there is no minus sign followed by a digit. "pos 12
                            // 34" writes "12", and "abc" writes nothing, which removes the line
                            // from the file.
                            string s3 = new Regex(@"(\d+)", RegexOptions.IgnoreCase).Match(s).Groups[1].Value;
                            if (!string.IsNullOrEmpty(s3))
                            {
                                sw.WriteLine(s3);
                            }
                        }
                    }
                    sw.Flush();
                    sw.Close();
                    fs.Close();
                }
            }
            // Shown even when the folder held no .txt files.
            MessageBox.Show("修改完成！", "成功");
        }
    }
}
