/*
 * Converts spreadsheet tables, .xls through NPOI and .csv through CSVHelper, from an input folder
 * into Lua files that each return a table of records. One of two start buttons sets the outPath
 * and useUTF8 fields. OutLuaFile then saves the folder settings, records inPath and the subfolder
 * option, and starts a BackgroundWorker. DoWork_Handler runs off the UI thread, converting the
 * .xls files and then the .csv files and reporting a running count, while ProgressChanged_Handler
 * and RunWorkerCompleted_Handler update the window. Both converters read marker rows in the first
 * column and pass the collected records to writeLuaFile, so every field the worker reads must be
 * set before RunWorkerAsync.
 */
using ICSharpCode.SharpZipLib.Zip;
using WpfApp1.tools;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;


namespace WpfApp1
{
    /// <summary>
    /// UIXlsToLua.xaml 的交互逻辑
    /// </summary>
    public partial class UIXlsToLua : Window
    {
        /// <summary>
        /// Section name under which Util.GetFolderPath and Util.SaveFolderPath keep this window's
        /// folders and checkbox state.
        /// </summary>
        private const string FolderName = "UIXlsToLua";
        /// <summary>
        /// Input folder, copied from textBox1 in OutLuaFile and read by the worker and by XlsToLua
        /// to mirror subfolders into the output.
        /// </summary>
        private string inPath;
        /// <summary>
        /// Output folder for the current run, set by whichever start button was pressed before
        /// OutLuaFile runs.
        /// </summary>
        private string outPath;
        public string ReceiveMes;
        /// <summary>
        /// True for the first start button: Lua files are written as UTF-8 without a byte-order
        /// mark, and CsvToLua writes the c-tagged columns. False writes with Encoding.Default and
        /// the s-tagged columns.
        /// </summary>
        private bool useUTF8;
        /// <summary>
        /// Snapshot of CbOut1 taken on the UI thread, so the worker can pick its search depth
        /// without touching the control.
        /// </summary>
        private bool? outCbCheck;

        static readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Replaced by a new worker on each run in OutLuaFile, so the handlers are attached once
        /// per worker.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWorker = new System.ComponentModel.BackgroundWorker();

        public UIXlsToLua()
        {
            InitializeComponent();

            this.Title += Util.GetWebsiteStr();
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            // Restores the folders saved by SaveVersions; the extra arguments are passed through
            // to Util.GetFolderPath.
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalMirserver", @"\Mir200\Envir\Data");
            textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalDev", @"\scripts\game_config");
            textBox3.Text = Util.GetFolderPath(FolderName, "output2");

            // The checkbox is stored as the string "1" or "0", and any other stored value leaves
            // it unchecked.
            CbOut1.IsChecked = Util.GetFolderPath(FolderName, "CbOut1_s") == "1";
        }

        private void Helpclick(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://video-help.example:9999/shipin/bgzhlua.mp4");
        }

        /// <summary>
        /// Each of the three browse handlers fills one text box: textBox1 for input, textBox2 for
        /// the first output and textBox3 for the second. A cancelled dialog leaves the box
        /// unchanged.
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = @"请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = @"请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void BtnOpenFileClicked3(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = @"请选择文件夹",
                ShowNewFolderButton = true
            };
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox3.Text = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Resets the bar and the label at both the start and the end of a run. State true hides
        /// both start buttons, so a second run cannot begin while the worker is busy.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            progressBar1.Value = 0;
            LabelProgress.Content = "0%";
            if (state)
            {
                btn_start.Visibility = Visibility.Hidden;
                btn_start2.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_start.Visibility = Visibility.Visible;
                btn_start2.Visibility = Visibility.Visible;
            }
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shows Util.mainScene again when this window closes, if one has been set.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }


        /// <summary>
        /// Persists the three folders and the checkbox under FolderName, so MainLoaded restores
        /// them the next time the window opens. It is called at the start of every run.
        /// </summary>
        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
            Util.SaveFolderPath(FolderName, "output2", textBox3.Text);

            Util.SaveFolderPath(FolderName, "CbOut1_s", CbOut1.IsChecked == true ? "1" : "0");
        }

        /// <summary>
        /// First start button. It requires an existing input folder. An empty textBox2 means
        /// writing into a Data客户端 folder created under the input folder, while a non-empty path
        /// must already exist.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录不存在！");
                return;
            }

            outPath = textBox2.Text;
            if (string.IsNullOrEmpty(outPath))
            {
                outPath = Path.Combine(textBox1.Text, "Data客户端");
                Util.CreateDir(outPath);
            }
            else
            {
                if (!Directory.Exists(outPath))
                {
                    MessageBox.Show("导出目录不存在");
                    return;
                }
            }
            useUTF8 = true;
            OutLuaFile();
        }

        /// <summary>
        /// Same checks for textBox3, defaulting to a Data服务端 folder. This run writes with
        /// Encoding.Default and, for CSV sources, the s-tagged columns.
        /// </summary>
        private void BtnCommandClicked2(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(textBox1.Text))
            {
                MessageBox.Show("导入目录不存在！");
                return;
            }

            outPath = textBox3.Text;
            if (string.IsNullOrEmpty(outPath))
            {
                outPath = Path.Combine(textBox1.Text, "Data服务端");
                Util.CreateDir(outPath);
            }
            else
            {
                if (!Directory.Exists(outPath))
                {
                    MessageBox.Show("导出目录不存在");
                    return;
                }
            }
            useUTF8 = false;
            OutLuaFile();
        }

        /// <summary>
        /// Runs on the UI thread: hides the start buttons, saves the settings, captures inPath and
        /// the subfolder option into fields, then launches the worker.
        /// </summary>
        private void OutLuaFile()
        {
            SetProcedureState(true);
            ReceiveMes = string.Empty;
            SaveVersions();
            inPath = textBox1.Text;
            ReadMD5Dic();

            outCbCheck = CbOut1.IsChecked;
            // A checked CbOut1 also searches subfolders; DoWork_Handler repeats this choice from
            // outCbCheck.
            SearchOption searchOption = outCbCheck == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // The ToLower check makes the extension match case-insensitive. A name ending in .xlsx
            // does not end in .xls, so those files are not counted or converted.
            var files = Directory.GetFiles(inPath, "*.*", searchOption).Where(s => s.ToLower().EndsWith(".xls") || s.ToLower().EndsWith(".csv"));
            progressBar1.Maximum = files.Count();
            bgWorker = new System.ComponentModel.BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWork_Handler);
            bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(ProgressChanged_Handler);
            bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        private void ReadMD5Dic()
        {

        }

        //进度变更之时调用的方法
        private void ProgressChanged_Handler(object sender, System.ComponentModel.ProgressChangedEventArgs args)
        {
            // ProgressPercentage holds the worker's running file count, not a percentage, so it
            // maps directly onto a bar whose Maximum is a file count.
            progressBar1.Value = args.ProgressPercentage;
            // Integer arithmetic: 3 files done out of 12 gives 3*100/12 = 25, shown as 25%.
            int present = args.ProgressPercentage * 100 / (int)progressBar1.Maximum;  //算完成百分比
            LabelProgress.Content = present.ToString() + "%";                          //显示
        }

        private string GetPythonArgs(string file)
        {
            Util.setBlank(ref file);
            string method = "PngSplit";
            return "function&&" + method + "&&" + file;
        }

        private void DoWork_Handler(object sender, System.ComponentModel.DoWorkEventArgs args)
        {
            System.ComponentModel.BackgroundWorker bgc = sender as System.ComponentModel.BackgroundWorker;

            string path = Environment.CurrentDirectory;
            CancellationToken token = cts.Token;
            int percent = 0;
            // Creates tempXls under the input folder. Any path containing tempXls is skipped
            // below, and RunWorkerCompleted_Handler deletes the folder if it holds no files.
            Util.CreateDir(Path.Combine(inPath, "tempXls"));
            SearchOption searchOption = outCbCheck == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // The .xls files are converted before the .csv files. Both lists are read fresh with
            // the same search option.
            foreach (var file in Directory.GetFiles(inPath, "*.*", searchOption).Where(s => s.ToLower().EndsWith(".xls")))
            {
                if (file.Contains("tempXls"))
                {
                    continue;
                }
                // Skips lock files, whose names begin with ~$.
                if (file.Contains(@"\~$"))
                {
                    continue;
                }
                string xlsPath = file;
                // ChangeFileName may rename two known files in place. NOEXECUTE means the target
                // name already exists, so this source is left alone and the existing target is
                // converted as its own entry in the list.
                string newPath = ChangeFileName(file);
                if (newPath == "NOEXECUTE")
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(newPath))
                {
                    xlsPath = newPath;
                }
                // Uses the renamed path when it exists and otherwise falls back to the original
                // path.
                if (File.Exists(xlsPath))
                {
                    XlsToLua(xlsPath);
                }
                else
                {
                    if (File.Exists(file))
                    {
                        XlsToLua(file);
                    }
                }


                // Counts only files that got past the skips above, and passes that count to
                // ReportProgress as the progress value.
                percent++;
                bgc.ReportProgress(percent);
            }


            foreach (var file in Directory.GetFiles(inPath, "*.*", searchOption).Where(s => s.ToLower().EndsWith(".csv")))
            {
                CsvToLua(file);

                percent++;
                bgc.ReportProgress(percent);
            }

        }

        private void RunWorkerCompleted_Handler(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            // Runs on the UI thread after the worker ends, and the buttons come back before any
            // message is shown.
            SetProcedureState(false);
            bgWorker.CancelAsync();
            // An exception that leaves DoWork_Handler, such as one from CsvToLua outside its try
            // block, is shown here. That path skips the temp cleanup and the success message.
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }

            string tempPath = Path.Combine(inPath, "tempXls");
            if (Directory.Exists(tempPath))
            {
                // The temp folder is removed only when it holds no files at any depth.
                if (Directory.GetFiles(tempPath, "*.*", SearchOption.AllDirectories).Length == 0)
                {
                    Directory.Delete(tempPath, true);
                }
            }


            MessageBox.Show("运行成功", "消息");
        }

        /// <summary>
        /// Converts one sheet into a Lua file, driven by column A. A first row starting with *
        /// skips the file, and rows containing ;; are skipped. A ///key row names the key field in
        /// column B. A /// row equal to "///" + readPattern supplies column tags. The next /// row
        /// after ///key is the header of field names. Rows without // are data once the header has
        /// been seen.
        /// </summary>
        private string XlsToLua(string xlsPath)
        {
            NPOIHelper npoiHelper = new NPOIHelper(xlsPath);
            try
            {
                Dictionary<int, List<string>> keyDic = new Dictionary<int, List<string>>();
                List<List<string>> outLuaDic = new List<List<string>>();        // 客户端
                List<List<string>> outLuaDic_s = new List<List<string>>();      // 服务端

                bool beginFlag = false;
                bool beginFlag2 = false;

                // The HSSFCell casts below assume the sheet comes from an .xls workbook.
                ISheet sheet = npoiHelper.ReadOnlydXml(false);

                int index = 1;

                string useIndexKey = string.Empty;   // 使用此字段作为table的key
                string readPattern = string.Empty;   // 读取模式
                List<string> useIndexList = new List<string>();    // index字段中的值 对应关系顺序
                List<string> relIndexList = new List<string>();   // index字段中的值

                Dictionary<int, string> readMap = new Dictionary<int, string>();
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null || row.GetCell(0) == null)
                    {
                        // The first row with no cell in column A ends the sheet, so rows after a
                        // blank row are never read.
                        break;
                    }

                    //第一个是*，读取的时候直接返回空
                    string value = row.GetCell(0).ToString();
                    // Only the first row is checked. A lone * does not count, because more than
                    // one character is required.
                    if (i == 0 && value.Length > 1 && value[0] == '*')    //传前端的文件都在第一行加个*标识符
                    {
                        return string.Empty;
                    }

                    //双判断斜杠 首行直接跳过
                    if (value.Contains(";;"))
                    {
                        continue;
                    }

                    //要忽略的字段第一行写//，后面的就不读取了
                    if (!value.Contains("//"))
                    {
                        // Data rows count only after the header row has set beginFlag. Rows before
                        // it, or rows with a blank column A, are dropped.
                        if (beginFlag && row != null && (row.GetCell(0) != null && !string.IsNullOrWhiteSpace(row.GetCell(0).ToString())))
                        {
                            List<string> rowContentList = new List<string>();
                            List<string> rowContentList_s = new List<string>();                    //s的内容
                            // Sentinel meaning that this row had no value for the key field.
                            string rowUseIndexStr = "-65536";
                            foreach (var keyInfo in keyDic)
                            {
                                var cellContent = row.GetCell(keyInfo.Key);

                                if (cellContent != null)
                                {
                                    string cellContentStr = "";
                                    // Formula cells use their cached result rather than the
                                    // formula text. A numeric result goes through double.ToString,
                                    // so a cached 3 is written as 3.
                                    if (cellContent.CellType == CellType.Formula && cellContent.CachedFormulaResultType == CellType.Numeric)
                                    {
                                        cellContentStr = cellContent.NumericCellValue.ToString();
                                    }
                                    else if (cellContent.CellType == CellType.Formula && cellContent.CachedFormulaResultType == CellType.String)
                                    {
                                        cellContentStr = cellContent.StringCellValue;
                                    }
                                    else
                                    {
                                        cellContentStr = cellContent.ToString();
                                    }

                                    if (!string.IsNullOrWhiteSpace(keyInfo.Value[0]) && !string.IsNullOrWhiteSpace(cellContentStr))
                                    {
                                        // Cells naming .png or .mp3 files without any < get
                                        // forward slashes, so a\b.png becomes a/b.png. Every other
                                        // text has each backslash doubled for Lua.
                                        if (!cellContentStr.Contains("<") && (cellContentStr.Contains(".png") || cellContentStr.Contains(".mp3") || cellContentStr.Contains(".MP3")))
                                        {
                                            cellContentStr = cellContentStr.Replace("\\", "/");
                                        }
                                        else
                                        {
                                            cellContentStr = cellContentStr.Replace("\\", "\\\\");
                                        }
                                        // Quotes are escaped after backslashes are handled, so the
                                        // backslash added here stays single.
                                        cellContentStr = cellContentStr.Replace("\"", "\\\"");

                                        // For example, a cell reading say "hi" becomes say \"hi\"
                                        // above, and GetRealOutStr then wraps it in single quotes
                                        // as 'say \"hi\"'.
                                        string realOutStr = GetRealOutStr(cellContentStr);

                                        // readPattern is not assigned anywhere in this method, so
                                        // every field goes into outLuaDic as name=value.
                                        if (string.IsNullOrEmpty(readPattern))
                                        {
                                            rowContentList.Add(keyInfo.Value[0] + "=" + realOutStr);
                                        }
                                        else if (keyInfo.Value[1].ToLower() == "cs")
                                        {
                                            rowContentList.Add(keyInfo.Value[0] + "=" + realOutStr);
                                            rowContentList_s.Add(keyInfo.Value[0] + "=" + realOutStr);
                                        }

                                        // Remembers this row's key-field value, already in Lua
                                        // literal form, for use as the table key.
                                        if (keyInfo.Value[0] == useIndexKey)
                                        {
                                            rowUseIndexStr = realOutStr;
                                        }
                                    }
                                }
                            }
                            // If any row lacks a key value, useIndexKey is cleared for the rest of
                            // the file, and writeLuaFile then numbers every record from 1.
                            if (!string.IsNullOrEmpty(useIndexKey))
                            {
                                if (rowUseIndexStr == "-65536")
                                {
                                    useIndexKey = string.Empty;
                                }
                                else
                                {
                                    relIndexList.Add(rowUseIndexStr);
                                }
                            }
                            // A row whose mapped cells are all blank adds no record, and when a
                            // key field is set it also clears useIndexKey.
                            if (rowContentList.Count > 0)
                            {
                                outLuaDic.Add(rowContentList);
                            }
                            if (rowContentList_s.Count > 0)
                            {
                                outLuaDic_s.Add(rowContentList_s);
                            }

                            index++;
                        }
                    }
                    else
                    {
                        if (value.Contains("///"))
                        {
                            // The ///key match is case-insensitive. Column B, if not blank, names
                            // the field whose values become table keys, and beginFlag2 arms the
                            // next /// row as the header.
                            if (value.ToLower() == "///key")
                            {
                                if (row.GetCell(1) != null)
                                {
                                    string usePrimary = row.GetCell(1).ToString();
                                    if (!string.IsNullOrWhiteSpace(usePrimary))
                                    {
                                        useIndexKey = usePrimary;
                                    }
                                }
                                beginFlag2 = true;
                            }
                            else if (value == "///" + readPattern)
                            {
                                // With readPattern empty, this branch matches a column A of
                                // exactly ///. Each cell's text is recorded by its column index,
                                // and readMap.Add throws on a second such row; the catch below
                                // reports that.
                                foreach (var cell in row)
                                {
                                    useIndexList.Add(cell.ToString());
                                    readMap.Add(((HSSFCell)cell).ColumnIndex, cell.ToString());
                                }
                            }
                            else
                            {
                                // The header row: each non-blank cell with all slashes removed
                                // becomes a field name, so ///id gives id. Columns with a blank
                                // header are not exported.
                                if (beginFlag2 && !value.ToLower().Contains("/key"))
                                {
                                    beginFlag = true;
                                    beginFlag2 = false;

                                    foreach (var cell in row)
                                    {
                                        string keyStr = cell.ToString().Replace("/", "");
                                        if (!string.IsNullOrWhiteSpace(keyStr))
                                        {
                                            string keyStrC = string.Empty;
                                            if (readMap.TryGetValue(((HSSFCell)cell).ColumnIndex, out string valueS))
                                            {
                                                keyStrC = valueS;
                                            }
                                            // A tag equal to "///" + readPattern, which is what
                                            // column A of the tag row holds, becomes CS.
                                            if (keyStrC == "///" + readPattern)
                                            {
                                                keyStrC = "CS";
                                            }

                                            // keyDic is keyed by column index, so a repeated
                                            // header row throws on the duplicate index, and the
                                            // data loop visits columns in header order.
                                            keyDic.Add(((HSSFCell)cell).ColumnIndex, new List<string> { keyStr, keyStrC });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // A sheet without a header row writes nothing.
                if (!beginFlag)
                {
                    return string.Empty;
                }

                string fileName = Path.GetFileNameWithoutExtension(xlsPath);

                string rootFolder = Path.GetDirectoryName(xlsPath);
                string checkfolder = inPath;
                // Copies under tempXls are mapped against tempXls itself, so they land where a
                // file at the same relative place under the input folder would.
                if (rootFolder.Contains("tempXls"))
                {
                    checkfolder = Path.Combine(inPath, "tempXls");
                }
                // Mirrors the subfolder: with input C:\in and output D:\out, C:\in\a\b.xls becomes
                // D:\out\a\b.lua.
                string outFolder = rootFolder.Replace(checkfolder, outPath);
                Util.CheckDir(outFolder);
                string toLuaPath = Path.Combine(outFolder, fileName + ".lua");
                // For .xls sources both start buttons write outLuaDic; useUTF8 only changes the
                // encoding.
                writeLuaFile(toLuaPath, outLuaDic, useIndexKey, relIndexList);
            }
            catch (Exception ex)
            {
                // Any exception for this file, including a failed write, shows a message naming
                // the file, and the worker then moves on to the next file.
                MessageBox.Show(xlsPath + "表格错误\n请关闭表格的筛选或冻结表格等功能", "错误");
            }


            return string.Empty;
        }

        /// <summary>
        /// Writes local config = { [key] = { name=value, ... }, ... } followed by return config,
        /// replacing any existing file.
        /// </summary>
        private void writeLuaFile(string luaPath, List<List<string>> outLuaDic, string useIndex, List<string> relIndexList)
        {
            using (FileStream toLuaFile = new FileStream(luaPath, FileMode.Create))
            {
                StreamWriter toFileStream = null;
                if (useUTF8)
                {
                    // UTF8Encoding(false) omits the byte-order mark.
                    toFileStream = new StreamWriter(toLuaFile, new UTF8Encoding(false));
                }
                else
                {
                    toFileStream = new StreamWriter(toLuaFile, Encoding.Default);
                }
                int useIndexNum = 0;       // 使用此字段作为table的key
                toFileStream.WriteLine("local config = { ");
                foreach (var luaDic in outLuaDic)
                {
                    string useIndexValue = string.Empty;       // 使用此字段作为table的key
                    // Keys come from relIndexList by position while a key field is set and entries
                    // remain; otherwise each record gets its 1-based position. With relIndexList
                    // ["101","102"], the records are written as [101] and [102], and a string key
                    // keeps its quotes, as in ["a"].
                    if (!string.IsNullOrEmpty(useIndex) && relIndexList.Count > useIndexNum)
                    {
                        useIndexValue = relIndexList[useIndexNum];
                    }
                    else
                    {
                        useIndexValue = (useIndexNum + 1).ToString();
                    }

                    toFileStream.WriteLine("\t[" + useIndexValue + "] = { ");


                    foreach (string fileLine in luaDic)
                    {
                        toFileStream.WriteLine("\t\t" + fileLine + ",");
                    }
                    toFileStream.WriteLine("\t},");
                    useIndexNum++;
                }
                toFileStream.WriteLine("}\r\nreturn config");
                toFileStream.Flush();
                toFileStream.Close();
                toLuaFile.Close();
            }
        }

        /// <summary>
        /// Turns cell text into a Lua literal. Text containing a comma is never treated as a
        /// number, because double.TryParse accepts thousands separators and "1,000" would become
        /// 1000. Numbers are written through double.ToString, so "12.0" becomes 12. Text with a
        /// leading zero stays a string: "007" becomes "007" in quotes, while "0.5" stays a number.
        /// </summary>
        private string GetRealOutStr(string inStr)
        {
            double tempD;
            if (!inStr.Contains(",") && double.TryParse(inStr, out tempD))
            {
                if (inStr.Length > 1 && inStr[0] == '0' && inStr[1] != '.')
                {
                    return "\"" + inStr + "\"";
                }
                return tempD.ToString();
            }
            // Line breaks are removed only from text values; the numbers returned above never
            // contain them.
            inStr = inStr.Replace("\r\n", "");
            inStr = inStr.Replace("\n", "");

            // Text that holds a double quote is wrapped in single quotes instead, with its
            // apostrophes escaped.
            if (inStr.Contains('"'))
            {
                return "'" + inStr.Replace("'", "\\'") + "'";
            }
            else
            {
                return "\"" + inStr + "\"";
            }
        }

        /// <summary>
        /// CSV variant of XlsToLua with the same column-A markers. Here the ///key row's third cell
        /// sets readPattern, a ///cs row tags the columns, and the tagged fields are split into a
        /// client list and a server list.
        /// </summary>
        private void CsvToLua(string csvPath)
        {
            ArrayList csvData = new ArrayList();
            try
            {
                CSVHelper csv = new CSVHelper(csvPath);
                // GetRowAL yields one ArrayList of cells per line. Only the read is inside the
                // try, so exceptions from the parsing below reach RunWorkerCompleted_Handler.
                csvData = csv.GetRowAL();
            }
            catch (Exception ex)
            {
                MessageBox.Show(csvPath + "表格错误\n请关闭表格的筛选或冻结表格等功能", "错误");
                return;
            }

            Dictionary<int, List<string>> keyDic = new Dictionary<int, List<string>>();
            List<List<string>> outLuaDic = new List<List<string>>();        // 客户端
            List<List<string>> outLuaDic_s = new List<List<string>>();      // 服务端

            bool beginFlag = false;
            bool beginFlag2 = false;


            int index = 1;

            string useIndexKey = string.Empty;
            string readPattern = string.Empty;
            List<string> relIndexList = new List<string>();    // index字段中的值

            Dictionary<int, string> readMap = new Dictionary<int, string>();
            for (int i = 0; i < csvData.Count; i++)
            {
                ArrayList thisRow = csvData[i] as ArrayList;
                // A missing row or a missing first cell ends reading.
                if (thisRow == null || thisRow[0] == null)
                {
                    break;
                }

                //第一个是*，读取的时候直接返回空
                string value = thisRow[0].ToString();
                if (i == 0 && value.Length > 1 && value[0] == '*')    //传前端的文件都在第一行加个*标识符
                {
                    return;
                }

                // Unlike XlsToLua, rows containing ;; are not skipped here; without // such a row
                // is read as data.
                if (value.Contains("//"))
                {
                    if (value.Contains("///"))
                    {
                        if (value.ToLower() == "///key")
                        {
                            if (thisRow.Count > 1 && thisRow[1] != null)
                            {
                                string usePrimary = thisRow[1].ToString();
                                if (!string.IsNullOrWhiteSpace(usePrimary))
                                {
                                    useIndexKey = usePrimary;
                                }
                            }
                            if (thisRow.Count > 2 && thisRow[2] != null)
                            {
                                string readPatternStr = thisRow[2].ToString();
                                if (!string.IsNullOrWhiteSpace(readPatternStr))
                                {
                                    readPattern = readPatternStr;
                                }
                            }
                            beginFlag2 = true;
                        }
                        else if (value.ToLower() == "///cs")
                        {
                            // The ///cs row is matched case-insensitively, and each column's text
                            // is stored by index as that column's tag. A second such row throws on
                            // the duplicate keys.
                            for (int j = 0; j < thisRow.Count; j++)
                            {
                                readMap.Add(j, thisRow[j].ToString());
                            }
                        }
                        else
                        {
                            if (beginFlag2 && !value.ToLower().Contains("/key"))
                            {
                                beginFlag = true;
                                beginFlag2 = false;


                                for (int j = 0; j < thisRow.Count; j++)
                                {
                                    string keyStr = thisRow[j].ToString().Replace("/", "");
                                    if (!string.IsNullOrWhiteSpace(keyStr))
                                    {
                                        // Tag text containing cs gives cs, otherwise text
                                        // containing c gives c, otherwise text containing s gives
                                        // s. An untagged or unmatched column defaults to cs, so
                                        // "S" gives s and "x" gives cs.
                                        string keyStrT = "cs";
                                        if (readMap.TryGetValue(j, out string valueStr))
                                        {
                                            if (valueStr.ToLower().Contains("cs"))
                                            {
                                                keyStrT = "cs";
                                            }
                                            else if (valueStr.ToLower().Contains("c"))
                                            {
                                                keyStrT = "c";
                                            }
                                            else if (valueStr.ToLower().Contains("s"))
                                            {
                                                keyStrT = "s";
                                            }
                                        }

                                        keyDic.Add(j, new List<string> { keyStr, keyStrT });
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (beginFlag && thisRow[0] != null && !string.IsNullOrWhiteSpace(thisRow[0].ToString()))
                    {

                        List<string> rowContentList = new List<string>();
                        List<string> rowContentList_s = new List<string>();                    //s的内容
                        string rowUseIndexStr = "-65536";
                        foreach (var keyInfo in keyDic)
                        {
                            if (keyInfo.Key < thisRow.Count && thisRow[keyInfo.Key] != null)
                            {
                                string cellContentStr = thisRow[keyInfo.Key].ToString();
                                if (!string.IsNullOrWhiteSpace(keyInfo.Value[0]) && !string.IsNullOrWhiteSpace(cellContentStr))
                                {
                                    string realOutStr = GetRealOutStr(cellContentStr);

                                    bool useItem = false;

                                    // A cs tag puts the field in both lists, c only in outLuaDic,
                                    // and s only in outLuaDic_s.
                                    if (keyInfo.Value[1].ToLower().Contains("c"))
                                    {
                                        rowContentList.Add(keyInfo.Value[0] + "=" + realOutStr);
                                        useItem = true;
                                    }
                                    if (keyInfo.Value[1].ToLower().Contains("s"))
                                    {
                                        rowContentList_s.Add(keyInfo.Value[0] + "=" + realOutStr);
                                        useItem = true;
                                    }
                                    if (!useItem)
                                    {
                                        rowContentList.Add(keyInfo.Value[0] + "=" + realOutStr);
                                        rowContentList_s.Add(keyInfo.Value[0] + "=" + realOutStr);
                                    }


                                    if (keyInfo.Value[0] == useIndexKey)
                                    {
                                        rowUseIndexStr = realOutStr;
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(useIndexKey))
                        {
                            if (rowUseIndexStr == "-65536")
                            {
                                useIndexKey = string.Empty;
                            }
                            else
                            {
                                relIndexList.Add(rowUseIndexStr);
                            }
                        }
                        if (rowContentList.Count > 0)
                        {
                            outLuaDic.Add(rowContentList);
                        }
                        if (rowContentList_s.Count > 0)
                        {
                            outLuaDic_s.Add(rowContentList_s);
                        }
                        index++;
                    }
                }
            }

            if (!beginFlag)
            {
                return;
            }

            //final need lua file
            string fileName_csv = Path.GetFileNameWithoutExtension(csvPath);
            // CSV output goes straight into outPath, without mirroring subfolders.
            string toLuaPa_csv = Path.Combine(outPath, fileName_csv + ".lua");
            // The first button writes the client list in UTF-8, and the second writes the server
            // list in Encoding.Default.
            if (useUTF8)
            {
                writeLuaFile(toLuaPa_csv, outLuaDic, useIndexKey, relIndexList);
            }
            else
            {
                writeLuaFile(toLuaPa_csv, outLuaDic_s, useIndexKey, relIndexList);
            }
        }

        /// <summary>
        /// Renames cfg_emoji.xls to cfg_chat_face.xls and cfg_newbuffer.xls to cfg_buff.xls in the
        /// same folder, returning the new path. It returns NOEXECUTE when the target name already
        /// exists, and an empty string for every other file. The move is permanent, so later runs
        /// find only the new name.
        /// </summary>
        private string ChangeFileName(string filePath)
        {
            if (Path.GetFileName(filePath) == "cfg_emoji.xls")
            {
                string newFilePath = Path.Combine(Path.GetDirectoryName(filePath), "cfg_chat_face.xls");
                if (File.Exists(newFilePath))
                {
                    return "NOEXECUTE";
                }
                File.Move(filePath, newFilePath);
                return newFilePath;
            }
            else if (Path.GetFileName(filePath) == "cfg_newbuffer.xls")
            {
                string newFilePath = Path.Combine(Path.GetDirectoryName(filePath), "cfg_buff.xls");
                if (File.Exists(newFilePath))
                {
                    return "NOEXECUTE";
                }
                File.Move(filePath, newFilePath);
                return newFilePath;
            }
            return string.Empty;
        }
    }
}
