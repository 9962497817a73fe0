/*
 * Lets the user pick an input and an output folder, copies the input's .lua and .png files into a
 * new "<input name>_mix" folder under the output, and runs one of three external tools from
 * tools\mixcode on the copied Lua files. The start click checks both folders, copies the combo-box
 * choices into fields and runs SaveOutList on a BackgroundWorker. Meanwhile the start button is
 * swapped for a label, until the completion handler shows success or the error. In the third mode
 * SaveOutList also writes devpack.json and re-encodes the Lua files as UTF-8.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace WpfApp1
{
    /// <summary>
    /// MixLua.xaml 的交互逻辑
    /// </summary>
    public partial class MixLua : Window
    {
        /// <summary>
        /// Key under which Util stores this window's last input and output folders, read in
        /// MainLoaded and written in SaveVersions.
        /// </summary>
        private string FolderName = "MixLua";
        private string inPath;
        private string outPath;
        /// <summary>
        /// CbEncode index: 1 writes UTF-8 with BOM, 0 without, and 2 leaves the tool's output as it
        /// is; only used when selOutType is 2.
        /// </summary>
        private int selEncode;
        /// <summary>
        /// CbType index: 0 runs main1.exe, 1 runs main2.exe with the filter list, and any other
        /// value runs main3.exe and writes devpack.json.
        /// </summary>
        private int selOutType;

        public MixLua()
        {
            InitializeComponent();
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // The two open buttons only matter for CbType index 1 and are shown again by
            // CbTypeSelChange.
            this.btnOpenTxt1.Visibility = Visibility.Hidden;
            this.btnOpenTxt2.Visibility = Visibility.Hidden;

            this.textBox1.Text = Util.GetFolderPath(FolderName, "input");
            this.textBox2.Text = Util.GetFolderPath(FolderName, "output");
            this.Title += Util.GetWebsiteStr();
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)//浏览
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true,
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dialog.SelectedPath;
            }
        }
        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)//浏览
        {

            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true,
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = dialog.SelectedPath;
            }
        }

        private void Windows_close(object sender, CancelEventArgs e)
        {
            // Returns to the window held in Util.mainScene, when one is set, as this window
            // closes.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        /// <summary>
        /// True hides the start button behind the label, so no second run can be started while the
        /// worker is busy.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            if (state)
            {
                this.btn_start.Visibility = Visibility.Hidden;
                this.lbStart.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_start.Visibility = Visibility.Visible;
                this.lbStart.Visibility = Visibility.Hidden;
            }
        }

        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }

        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("请选择导入目录！");
                return;
            }
            if (!Directory.Exists(textBox2.Text))
            {
                MessageBox.Show("请选择导出目录！");
                return;
            }

            // The values are copied into fields here because the worker thread must not read WPF
            // controls.
            inPath = textBox1.Text;
            // Example: input D:\game\src and output E:\out give E:\out\src_mix.
            outPath = Path.Combine(textBox2.Text, Path.GetFileName(inPath) + "_mix");
            selEncode = CbEncode.SelectedIndex;
            selOutType = CbType.SelectedIndex;

            Util.CreateDir(outPath);

            // Stores both paths so MainLoaded fills them in on the next opening.
            SaveVersions();

            SetProcedureState(true);
            var task1 = new BackgroundWorker();
            task1.WorkerReportsProgress = true;
            task1.WorkerSupportsCancellation = true;
            task1.DoWork += new DoWorkEventHandler(DoWork_Handler);
            task1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);

            if (!task1.IsBusy)
            {
                task1.RunWorkerAsync();
            }
        }

        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            // Runs back on the UI thread; an exception thrown in SaveOutList arrives here as
            // args.Error.
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            MessageBox.Show("导出完成", "成功");
        }

        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            SaveOutList();
        }

        private string ChangeLan(string text)
        {
            byte[] lans = Encoding.GetEncoding("UTF-8").GetBytes(text);
            lans = Encoding.Convert(Encoding.GetEncoding("UTF-8"), Encoding.GetEncoding("GB2312"), lans);
            return Encoding.GetEncoding("GB2312").GetString(lans);
        }

        private void SaveOutList()
        {
            //拷贝到导出目录
            var files = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".lua") || s.ToLower().EndsWith(".png"));
            foreach (var file in files)
            {
                var newpath = file.Replace(inPath, outPath);
                Util.CheckDir(Path.GetDirectoryName(newpath));
                File.Copy(file, newpath);
            }

            //当前目录
            var dir = Path.Combine(Path.Combine(System.Environment.CurrentDirectory, "tools", "mixcode"), "out_list.txt");
            // Removes the previous run's list, so only this run's Lua paths are listed.
            if (File.Exists(dir))
            {
                File.Delete(dir);
            }

            //获取过滤文件
            var ingorFils = new Dictionary<string, bool>();
            if (selOutType == 1)
            {
                // One file name per CRLF line, blank lines dropped; duplicates collapse into one
                // key, and matching is by exact, case-sensitive file name without folder.
                var ingorStrs = File.ReadAllText(Path.Combine(System.Environment.CurrentDirectory, @"tools\mixcode\过滤文件.txt"), Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                //添加过滤文件
                foreach (var item in ingorStrs)
                {
                    ingorFils[item] = true;
                }
            }

            //写入lua路径
            var luaPaths = Directory.GetFiles(outPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".lua"));
            // The list of copied Lua files is written to the tools folder right before DoLuaFile
            // starts the tool there.
            var file1 = new FileStream(dir, FileMode.Create);
            StreamWriter writer = new StreamWriter(file1, Encoding.GetEncoding("GB2312"));//需要支持中文
            foreach (var path in luaPaths)
            {
                // Only mode 1 skips names from the filter file; the other modes list every copied
                // Lua file.
                if (selOutType == 1)
                {
                    var fileName = Path.GetFileName(path);
                    if (ingorFils.ContainsKey(fileName))
                    {
                        continue;
                    }
                }

                writer.WriteLine(path);
            }
            writer.Close();
            file1.Close();

            //运行lua混淆
            DoLuaFile();

            //混淆工具3
            if (selOutType == 2)
            {
                //开发版本
                //插入五个最大文件
                var infoes = new List<FileSizeInfo>();
                // Takes every copied source file, .png included, not only the Lua files.
                foreach (var item in files)
                {
                    var info1 = new FileInfo(item);
                    string devPath = Path.GetDirectoryName(inPath);
                    string str1 = item.Replace(devPath + "\\", "");
                    str1 = str1.Replace(".lua", "");
                    infoes.Add(new FileSizeInfo(str1, info1.Length));
                }
                // Compare puts larger files first, so the first five entries are the five largest.
                infoes.Sort(new Comparison<FileSizeInfo>(Compare));

                var list = new List<string>();
                int j = 0;
                foreach (FileSizeInfo info in infoes)
                {
                    if (j >= 5)
                    {
                        break;
                    }
                    list.Add(info.path.Replace("\\", "/"));
                    j++;
                }

                string path1 = Path.Combine(outPath, "devpack.json");
                if (File.Exists(path1))
                {
                    File.Delete(path1);
                }
                var str = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None);
                var file2 = new FileStream(path1, FileMode.OpenOrCreate);
                // The JSON array is written as UTF-8 without BOM.
                StreamWriter write = new StreamWriter(file2, new System.Text.UTF8Encoding(false));
                write.WriteLine(str);
                write.Close();
                file2.Close();
            }

            if (selEncode != 2 && selOutType == 2)
            {
                // The Where filter runs again over the file array read before the tool ran, so
                // files the tool removed are skipped by the Exists check.
                foreach (var path in luaPaths)
                {
                    if (File.Exists(path))
                    {
                        var inStream = new FileStream(path, FileMode.Open);
                        byte[] bytes = new byte[inStream.Length];
                        inStream.Seek(0, SeekOrigin.Begin);
                        inStream.Read(bytes, 0, bytes.Length);
                        // Read as UTF-8; a BOM already there is dropped, so the writer alone
                        // decides whether one is written.
                        var str = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
                        inStream.Close();

                        // FileMode.Create truncates the file, which is why the whole text was read
                        // into str first.
                        var outStream = new FileStream(path, FileMode.Create);
                        StreamWriter outWriter = null;
                        if (selEncode == 1)//带bom
                        {
                            outWriter = new StreamWriter(outStream, new System.Text.UTF8Encoding(true));
                        }
                        else
                        {
                            outWriter = new StreamWriter(outStream, new System.Text.UTF8Encoding(false));
                        }
                        if (outWriter != null)
                        {
                            // WriteLine adds one line break after the original text.
                            outWriter.WriteLine(str);
                        }
                        outWriter.Close();
                        outStream.Close();
                    }
                }
            }
        }

        private int Compare(FileSizeInfo f1, FileSizeInfo f2)
        {
            // Arguments are swapped for descending order: sizes 10 and 20 give 20.CompareTo(10) =
            // 1, so the 20-byte file sorts first.
            return f2.size.CompareTo(f1.size);
        }
        private void DoLuaFile()
        {
            // Runs cmd.exe without a window and feeds it commands through standard input.
            var process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            var dir = Path.Combine(System.Environment.CurrentDirectory, "tools", "mixcode");
            process.StandardInput.WriteLine("cd /d" + dir);
            if (selOutType == 0)//弱混淆
            {
                // "&exit" closes cmd once the tool returns, which ends the wait below.
                process.StandardInput.WriteLine("main1.exe&exit");
            }
            else if (selOutType == 1)//强混淆
            {
                process.StandardInput.WriteLine("main2.exe&exit");
            }
            else//混淆工具3
            {
                process.StandardInput.WriteLine("main3.exe&exit");
            }
            process.StandardInput.AutoFlush = true;
            // Waits at most 300000 ms (five minutes); the steps after DoLuaFile then read the Lua
            // files whether or not the tool finished.
            process.WaitForExit(300000);
            process.Close();
        }

        private void CbTypeSelChange(object sender, SelectionChangedEventArgs e)
        {
            // Returns while the button field is still null, as when the selection event fires
            // before all controls are assigned.
            if (this.btnOpenTxt1 == null)
            {
                return;
            }
            var cb = sender as System.Windows.Controls.ComboBox;
            // Both buttons open files that only mode 1 uses: keys.lua and the filter file.
            this.btnOpenTxt1.Visibility = cb.SelectedIndex == 1 ? Visibility.Visible : Visibility.Hidden;
            this.btnOpenTxt2.Visibility = cb.SelectedIndex == 1 ? Visibility.Visible : Visibility.Hidden;
        }

        private void OpenTxtClick1(object sender, RoutedEventArgs e)
        {
            Util.OpenSelPath(Path.Combine(System.Environment.CurrentDirectory, @"tools\mixcode\keys.lua"));
        }
        private void OpenTxtClick2(object sender, RoutedEventArgs e)
        {
            // The same filter file that SaveOutList reads in mode 1.
            Util.OpenSelPath(Path.Combine(System.Environment.CurrentDirectory, @"tools\mixcode\过滤文件.txt"));
        }
    }

    /// <summary>
    /// Pairs a source file's relative path, with ".lua" removed, with its size in bytes, so
    /// SaveOutList can pick the five largest files for devpack.json.
    /// </summary>
    class FileSizeInfo
    {
        public string path;
        public double size;

        public FileSizeInfo(string _path, double _size)
        {
            path = _path;
            size = _size;
        }
    }
}
