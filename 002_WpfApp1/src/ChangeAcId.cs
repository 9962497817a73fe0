/*
 * Converts a chosen folder's .plist sprite sheets from one numeric id to another, working on
 * copies that sit next to the originals. The button handler checks the folder and the two ids,
 * collects every .plist file under the folder, then runs a BackgroundWorker. The worker renames
 * each matching file pair by swapping the fourth underscore-separated name token and rewrites the
 * copy's XML through ChangePlisId. Progress flows back to the UI through ReportProgress, and the
 * completion handler restores the start button and reports success or the error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace WpfApp1
{
    /// <summary>
    /// ChangeAcId.xaml 的交互逻辑
    /// </summary>
    public partial class ChangeAcId : Window
    {
        /// <summary>
        /// Key under which Util saves and restores this window's last input folder; the constructor
        /// reads it and BtnCommandClicked writes it.
        /// </summary>
        private const string FolderName = "ChangeAcId";
        private string inPath;
        /// <summary>
        /// Both ids are kept as the typed text and compared as strings, so an id typed as "05"
        /// never matches a name token "5".
        /// </summary>
        private string isStr1;
        private string isStr2;
        /// <summary>
        /// Lazy Where query over the array Directory.GetFiles returns; Count() and the worker loop
        /// each re-run the filter over that same array.
        /// </summary>
        private IEnumerable<string> filesList;

        /// <summary>
        /// Number of .plist files handled so far; it is passed to ReportProgress as the raw count,
        /// not as a percentage.
        /// </summary>
        private int file_num;
        /**
        *后台进程
        **/
        private BackgroundWorker bgWorker;
        public ChangeAcId()
        {
            this.InitializeComponent();
            Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input");
            AddToolTip();
        }

        private void AddToolTip()
        {
        }


        /// <summary>
        /// Opens a WinForms folder dialog starting at input_dir and returns the chosen path on OK;
        /// on cancel it returns input_dir, so the text box keeps its old value.
        /// </summary>
        public string GetButton_Click(string input_dir)
        {
            //选择文件夹
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.PresentationSource.FromVisual(this);
            dialog.Description = "请选择文件夹";
            var input_dir_tmp = input_dir;
            //新建文件夹按钮可用
            dialog.ShowNewFolderButton = true;
            dialog.SelectedPath = input_dir; // 初始选中的路径
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                input_dir_tmp = dialog.SelectedPath; // 用户选择的路径
            }
            return input_dir_tmp;
        }
        private void btnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            textBox1.Text = GetButton_Click(textBox1.Text);
        }
        /// <summary>
        /// Closing this window opens a new MainWindow centred over it: with Left 100, Width 800 and
        /// a 600-wide MainWindow, the new Left is 100 + (800 - 600) / 2 = 200.
        /// </summary>
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainWindow designer = new MainWindow();
            designer.Left = this.Left + (this.Width - designer.Width) / 2;
            designer.Top = this.Top + (this.Height - designer.Height) / 2;
            designer.Show();
        }

        /// <summary>
        /// Zeroes the bar and label for each run; true hides the start button so a second run can't
        /// start mid-job, and false shows it again.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar.Value = 0;
            LabelProgress.Content = ("0%");

            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
            }
        }


        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录不存在");
                return;
            }

            // The folder is saved before the ids are checked, so a valid folder is remembered even
            // when the ids are rejected.
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            inPath = textBox1.Text;

            // The ids must parse as int, but only their text is kept for matching.
            if (!int.TryParse(tbId1.Text, out _) || !int.TryParse(tbId2.Text, out _))
            {
                System.Windows.MessageBox.Show("编号错误!", "提示");
                return;
            }
            isStr1 = tbId1.Text;
            isStr2 = tbId2.Text;


            SetProcedureState(true);
            filesList = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".plist"));
            // The maximum is the file count because the worker reports counts; the bar then
            // reaches its end when all files are done.
            progressBar.Maximum = filesList.Count();
            file_num = 0;
            // 后台处理
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true; // 获取或设置一个值，该值指示 System.ComponentModel.BackgroundWorker 能否报告进度更新。
            bgWorker.WorkerSupportsCancellation = true; //  获取或设置一个值，该值指示 System.ComponentModel.BackgroundWorker 是否支持异步取消操作。
            bgWorker.DoWork += DoWork_Handler;
            bgWorker.ProgressChanged += ProgressChanged_Handler;
            bgWorker.RunWorkerCompleted += RunWorkerCompleted_Handler;
            //以异步方式 启动操作。
            if (!bgWorker.IsBusy)
                bgWorker.RunWorkerAsync();
        }
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            //更新进度条
            progressBar.Value = args.ProgressPercentage;
            // Turns the count into a percentage: 10 of 40 files gives 10 * 100 / 40 = 25%. With no
            // .plist files the loop never reports, so this division is never reached.
            var progress = args.ProgressPercentage * 100 / (int)progressBar.Maximum;
            LabelProgress.Content = (progress.ToString() + "%");
        }

        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                // An exception thrown in the worker arrives here wrapped by Parallel.ForEach in an
                // AggregateException; GetBaseException unwraps it to the inner message.
                MessageBox.Show(args.Error.GetBaseException().Message, "消息");
                return;
            }
            MessageBox.Show("运行成功", "消息");
        }

        /// <summary>
        /// 多线程执行，不阻塞挂起主线程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            var curPath = Environment.CurrentDirectory;
            var cts = new CancellationTokenSource();
            ParallelOptions options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 1,
                CancellationToken = cts.Token
            };

            // A parallelism of 1 runs the files one at a time, so file_num++ and ReportProgress
            // are never run by two threads at once.
            Parallel.ForEach(filesList, options, (plistPath, state) =>
            {
                var fileName = Path.GetFileNameWithoutExtension(plistPath);
                // Example with ids 5 and 7: "a_b_c_5_d" splits into a, b, c, 5, d; token 3
                // matches, and the name is rebuilt as "a_b_c_7_d". Empty tokens are dropped, so
                // "a__b_c_5" becomes "a_b_c_7".
                var keys = fileName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                if (keys.Length >= 4 && keys[3] == isStr1)
                {
                    var oldPngName = keys[0];
                    for (int i = 1; i < keys.Length; i++)
                    {
                        if (i == 3)
                        {
                            oldPngName = oldPngName + "_" + isStr2;
                            continue;
                        }

                        oldPngName = oldPngName + "_" + keys[i];
                    }

                    var dirName = Path.GetDirectoryName(plistPath);

                    var newPlistPath = Path.Combine(dirName, oldPngName + ".plist");
                    var oldPngPath = Path.Combine(dirName, fileName + ".png");
                    var newPngPath = Path.Combine(dirName, oldPngName + ".png");

                    // The copy runs only when the matching .png exists and neither target exists,
                    // so existing files are never overwritten.
                    if (File.Exists(oldPngPath) && !File.Exists(newPlistPath) && !File.Exists(newPngPath))
                    {
                        File.Copy(plistPath, newPlistPath);
                        File.Copy(oldPngPath, newPngPath);

                        ChangePlisId(newPlistPath, isStr1, isStr2, oldPngName + ".png");
                    }
                }
                // Every .plist file is counted, matched or not, so the final count equals the
                // bar's maximum.
                file_num++;
                bgWorker.ReportProgress(file_num);
            });
        }


        /// <summary>
        /// 重新生成plist
        /// </summary>
        /// <param name="plistPath"></param>
        private void ChangePlisId(string plistPath, string oldId, string newId, string newPngName)
        {
            // Edits the copied plist in place; it is only called on the copy, so the original file
            // keeps its old names.
            try
            {
                // 读取原始的plist文件
                XDocument plistDoc = XDocument.Load(plistPath);
                XElement plistXml = plistDoc.Root;
                XElement dict = plistXml.Element("dict");

                #region 修改plist
                // In the last child of the top dict, any element whose text contains ".png" is
                // pointed at the renamed image.
                var values = dict.Elements().Last().Elements();//metadata
                if (values != null)
                {
                    foreach (XElement frame in values)
                    {
                        if (frame.Value.Contains(".png"))//如果图片
                        {
                            frame.Value = newPngName;
                        }
                    }
                }

                var key = dict.Element("key");
                // The first nested dict's children alternate key and value, so even indexes are
                // the frame-name keys that get renamed.
                var values1 = dict .Element("dict").Elements();
                var index = 0;
                foreach (XElement frame in values1)
                {
                    if (index % 2 == 0)
                    {
                        var valueKeys = frame.Value.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                        // Frame names need at least six tokens, unlike the four needed for file
                        // names, but they use the same token-3 swap as the worker.
                        if (valueKeys.Length >= 6 && valueKeys[3] == isStr1)
                        {
                            var oldPngName = valueKeys[0];
                            for (int i = 1; i < valueKeys.Length; i++)
                            {
                                if (i == 3)
                                {
                                    oldPngName = oldPngName + "_" + isStr2;
                                    continue;
                                }

                                oldPngName = oldPngName + "_" + valueKeys[i];
                            }

                            frame.Value = oldPngName;
                        }
                    }
                    index++;
                }

                #endregion
                plistXml.Save(plistPath);
            }
            catch (Exception e)
            {
                // Errors are caught here, so they never reach args.Error; the message box shows
                // them and the loop moves on to the next file.
                MessageBox.Show("check_plist_offset_err：" + e.Message);
            }
        }
    }
}
