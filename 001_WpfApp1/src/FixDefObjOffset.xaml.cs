/*
 * Fixes sprite offsets in object plist files based on what the binary map files reference. The
 * user picks a root folder, and a BackgroundWorker runs two passes. First, every .map file under
 * scene\map is parsed and merged into needChangeOffsetDic, keyed by area number and then by png
 * name. Second, each objN_*.plist under scene\objects whose area was collected has its offset
 * values reset to {0,0} for images marked false, while images marked true keep their offsets.
 * Progress goes to the bar, and results appear in a label that fades in, then fades out when a
 * timer fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace WpfApp1
{
    public partial class FixDefObjOffset : Window
    {
        private const string FolderName = "FixDefObjOffset";
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private string inPath;
        private string mapPath;
        /// <summary>
        /// Written by LoadMap and read by DoWork_Handler, both on the worker thread; DoWork_Handler
        /// replaces it at the start of each run. A true value marks a frame inside a flagged range
        /// and keeps its offset; false marks an image referenced alone, whose offset is reset.
        /// </summary>
        private Dictionary<int, Dictionary<string, bool>> needChangeOffsetDic = new Dictionary<int, Dictionary<string, bool>>();
        /// <summary>
        /// Set on the worker thread to the number of map and plist files, and read by
        /// ProgressChanged_Handler as the bar maximum.
        /// </summary>
        private double maximum = 100;
        /// <summary>
        /// One-shot hide timer for the message overlay: ShowMessageLable starts it and HandleTime2
        /// stops it on its first tick.
        /// </summary>
        private System.Windows.Forms.Timer _timerGetTime2;

        private Dictionary<int, bool> defMapAreaDic = new Dictionary<int, bool>();

        private static readonly CancellationTokenSource cts = new CancellationTokenSource();

        public FixDefObjOffset()
        {
            this.InitializeComponent();
            this.Title += Util.GetWebsiteStr();
        }

        private void MainLoaded(object sender, RoutedEventArgs e)
        {
            this.textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev", "");

            this.InitShowTimer();

            this.InitDefMapAreaDic();
        }

        /// <summary>
        /// Areas listed here are skipped entirely when maps are scanned, so plists for these areas
        /// are never edited unless another area supplies entries.
        /// </summary>
        private void InitDefMapAreaDic()
        {
            this.defMapAreaDic = new Dictionary<int, bool>();

            this.defMapAreaDic[1] = true;
            this.defMapAreaDic[2] = true;
            this.defMapAreaDic[3] = true;
            this.defMapAreaDic[4] = true;
            this.defMapAreaDic[5] = true;
            this.defMapAreaDic[6] = true;
            this.defMapAreaDic[7] = true;
            this.defMapAreaDic[8] = true;
            this.defMapAreaDic[9] = true;
            this.defMapAreaDic[10] = true;
            this.defMapAreaDic[13] = true;
            this.defMapAreaDic[14] = true;
            this.defMapAreaDic[16] = true;
            this.defMapAreaDic[17] = true;
            this.defMapAreaDic[18] = true;
            this.defMapAreaDic[20] = true;
            this.defMapAreaDic[21] = true;
            this.defMapAreaDic[22] = true;
            this.defMapAreaDic[23] = true;

            this.defMapAreaDic[24] = true;
            this.defMapAreaDic[25] = true;
            this.defMapAreaDic[26] = true;
            this.defMapAreaDic[27] = true;
            this.defMapAreaDic[28] = true;
            this.defMapAreaDic[29] = true;
            this.defMapAreaDic[30] = true;

            this.defMapAreaDic[40] = true;
            this.defMapAreaDic[50] = true;
            this.defMapAreaDic[54] = true;
            this.defMapAreaDic[88] = true;
        }

        /// <summary>
        /// Only the presence of the key counts; the stored bool is ignored.
        /// </summary>
        private bool IsDefMapArea(int area)
        {
            bool mapArea;
            if (this.defMapAreaDic.TryGetValue(area, out mapArea))
            {
                return true;
            }
            return false;
        }

        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.textBox1.Text = dlg.SelectedPath;
            }
        }

        private void TextChanged1(object sender, TextChangedEventArgs e)
        {
            Util.SaveFolderPath(FolderName, "input", this.textBox1.Text, "generalDev");
        }

        /// <summary>
        /// Hiding the start button while a run is active keeps it from being clicked again until
        /// RunWorkerCompleted_Handler shows it.
        /// </summary>
        public void SetProcedureState(bool state)
        {
            this.progressBar1.Value = 0;
            this.LabelProgress.Content = "0%";
            if (state)
            {
                this.btnStart.Visibility = Visibility.Hidden;
            }
            else
            {
                this.btnStart.Visibility = Visibility.Visible;
            }
        }

        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            this.mesShow.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 1500 ms is how long a message stays fully visible after its 0.3 s fade-in before the
        /// fade-out begins.
        /// </summary>
        private void InitShowTimer()
        {
            this._timerGetTime2 = new System.Windows.Forms.Timer();
            this._timerGetTime2.Tick += this.HandleTime2;
            this._timerGetTime2.Interval = 1500;//执行间隔x毫秒 
        }

        /// <summary>
        /// Stopping first makes the timer fire only once per message; the fade-out's Completed
        /// handler then hides the overlay.
        /// </summary>
        public void HandleTime2(System.Object myObject, EventArgs myEventArgs)
        {
            this._timerGetTime2.Stop();
            DoubleAnimation db = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            db.Completed += this.AnimationHeightCompleted;
            this.mesShow.BeginAnimation(Grid.OpacityProperty, db);
        }

        private void ShowMessageLable(string str)
        {
            this.MessageLable.Content = str;
            this.mesShow.Opacity = 0;
            this.mesShow.Visibility = Visibility.Visible;
            DoubleAnimation da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            this.mesShow.BeginAnimation(Grid.OpacityProperty, da);
            // Stop then Start restarts the countdown, so a new message always gets the full 1.5 s
            // even if an earlier one was still showing.
            this._timerGetTime2.Stop();
            this._timerGetTime2.Start();
        }

        /// <summary>
        /// Both scene\objects and scene\map must exist under the chosen root before any work
        /// starts.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.textBox1.Text))
            {
                System.Windows.MessageBox.Show("请选择导入路径！");
                return;
            }
            this.inPath = System.IO.Path.Combine(this.textBox1.Text, @"scene\objects");
            if (!System.IO.Directory.Exists(this.inPath))
            {
                System.Windows.MessageBox.Show(this.inPath + "不存在!");
                return;
            }
            this.mapPath = System.IO.Path.Combine(this.textBox1.Text, @"scene\map");
            if (!System.IO.Directory.Exists(this.mapPath))
            {
                System.Windows.MessageBox.Show(this.mapPath + "不存在!");
                return;
            }
            this.SetProcedureState(true);

            //初始化BackgroundWorker类
            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            //注册开始工作发法
            this.bgWorker.DoWork += this.DoWork_Handler;
            //注册进度更新方法
            this.bgWorker.ProgressChanged += this.ProgressChanged_Handler;
            //注册工作完成后方法
            this.bgWorker.RunWorkerCompleted += this.RunWorkerCompleted_Handler;
            if (!this.bgWorker.IsBusy)
            {
                //开始异步操作
                this.bgWorker.RunWorkerAsync();
            }
        }

        //进度更新
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            this.progressBar1.Maximum = this.maximum;
            this.progressBar1.Value = args.ProgressPercentage;
            // Example: 3 maps and 5 matching plists give maximum 8; at progress 4 the label reads
            // 4*100/8 = 50%. Plists skipped in DoWork_Handler never report progress, so the label
            // stays below 100% when any are skipped.
            int percentage = args.ProgressPercentage * 100 / (int)this.progressBar1.Maximum;
            this.LabelProgress.Content = percentage.ToString() + "%";
        }

        //工作完成
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            // Exceptions thrown in DoWork_Handler, such as a map file that cannot be opened,
            // arrive here as args.Error, and their message replaces the success text.
            this.SetProcedureState(false);
            this.bgWorker.CancelAsync();
            if (args.Error != null)
            {
                this.ShowMessageLable(args.Error.Message);
                return;
            }
            this.ShowMessageLable("修改完成");
        }
        //工作开始
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            var worker = sender as BackgroundWorker;
            int progress = 0;

            this.needChangeOffsetDic = new Dictionary<int, Dictionary<string, bool>>();

            // All maps are loaded before any plist is touched, so every plist is judged against
            // the merged result of all maps.
            IEnumerable<string> mapFiles = Directory.GetFiles(this.mapPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".map"));
            IEnumerable<string> plistFiles = Directory.GetFiles(this.inPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".plist"));
            this.maximum = mapFiles.Count() + plistFiles.Count();
            string filename;
            foreach (string file in mapFiles)
            {
                this.LoadMap(file);
                progress += 1;
                worker.ReportProgress(progress);
            }

            foreach (string file in plistFiles)
            {
                filename = file;
                // Example: a name containing obj11_000 yields group "11" and area 11; files with
                // no match, a non-numeric group, or an area no map produced are skipped.
                string areaStr = new Regex("obj(\\d+)_\\w+", RegexOptions.IgnoreCase).Match(filename).Groups[1].Value;

                int area;
                Dictionary<string, bool> offsetDic;
                if (String.IsNullOrEmpty(areaStr) || !int.TryParse(areaStr, out area) || !this.needChangeOffsetDic.TryGetValue(area, out offsetDic))
                {
                    continue;
                }
                this.ChangePlistOffset(filename, offsetDic);
                progress += 1;
                worker.ReportProgress(progress);
            }
        }

        /// <summary>
        /// Gzipped files and names without "obj" are left untouched. Any failure while loading or
        /// editing is swallowed, and then the file is not saved.
        /// </summary>
        private void ChangePlistOffset(string plistPath, Dictionary<string, bool> offsetDic)
        {
            if (Util.isGzipped(plistPath))
            {
                return;
            }
            if (!Path.GetFileName(plistPath).Contains("obj"))
            {
                return;
            }
            try
            {
                XElement xroot = XDocument.Load(plistPath).Root;
                XElement xdict = xroot.Element("dict");
                // Children of the inner dict alternate between a key element holding the png name
                // and a dict element holding that frame's properties, so even indices give names
                // and odd indices give property sets.
                IEnumerable<XElement> xkey = xdict.Element("dict").Elements();
                int i = 0;
                string pngName = string.Empty;
                foreach (XElement element in xkey)
                {
                    if (i % 2 == 0)
                    {
                        pngName = element.Value;
                    }
                    else
                    {
                        string p_key = string.Empty;
                        foreach (XElement xelement2 in element.Elements())
                        {
                            // p_key holds the previous sibling's text, so when it equals "offset"
                            // the current element is the offset value. Only images mapped to false
                            // are reset; images that are unknown or true keep their offset.
                            if (xelement2.Value != "{0,0}" && p_key == "offset")
                            {
                                bool needChange;
                                if (offsetDic.TryGetValue(pngName, out needChange) && !needChange)
                                {
                                    xelement2.Value = "{0,0}";
                                }
                            }
                            p_key = xelement2.Value;
                        }
                    }
                    i++;
                }
                // Saving through the root writes the modified tree back over the same file.
                xroot.Save(plistPath);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Parses one map file into a local per-area dictionary, then merges it into the shared
        /// field. If reading any cell fails, the method returns before the merge, so that map
        /// contributes nothing.
        /// </summary>
        private void LoadMap(string mapPath)
        {
            BinaryReader binaryReader = new BinaryReader(new FileStream(mapPath, FileMode.Open));
            // The header is 2+2+16+8+23+1 = 52 bytes. Only the dimensions and the first byte of
            // the 23-byte block, used as the format version, are kept.
            ushort width = binaryReader.ReadUInt16();
            ushort height = binaryReader.ReadUInt16();
            binaryReader.ReadBytes(16);
            binaryReader.ReadBytes(8);
            byte[] s = binaryReader.ReadBytes(23);
            int mapVerion = System.Text.Encoding.ASCII.GetChars(s)[0];
            Dictionary<int, Dictionary<string, bool>> needChangeOffsetDic = new Dictionary<int, Dictionary<string, bool>>();

            binaryReader.ReadBytes(1);
            // Cells are read column by column, width times height. Each cell is 12 bytes in the
            // base layout, 14 bytes for version 2 and 36 bytes for version 6.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    try
                    {
                        // Every field of the cell is consumed even when unused, keeping the stream
                        // aligned for the next cell.
                        ushort mapX = binaryReader.ReadUInt16();
                        ushort mapY = binaryReader.ReadUInt16();
                        ushort wMidImg = binaryReader.ReadUInt16();
                        byte[] middleRef = binaryReader.ReadBytes(6);
                        char cMiddleFlag = (char)middleRef[2];
                        char cMiddleFileIdx = (char)0;
                        int area = 0;
                        if (mapVerion == 2)
                        {
                            byte[] testByt = binaryReader.ReadBytes(2);
                            cMiddleFileIdx = (char)middleRef[4];
                            char cMiddleMirror = (char)testByt[0];
                            char cMiddleUnknown2 = (char)testByt[1];
                        }
                        else if (mapVerion == 6)
                        {
                            byte[] testByt = binaryReader.ReadBytes(2);
                            cMiddleFileIdx = (char)middleRef[4];
                            char cMiddleMirror = (char)testByt[0];
                            char cMiddleUnknown2 = (char)testByt[1];

                            binaryReader.ReadBytes(22);
                        }
                        else
                        {
                            cMiddleFileIdx = (char)middleRef[4];
                        }

                        int wImgNoMiddle = 0;
                        int wImgMiddle = -1;
                        int area_num = 1;
                        // The top bit is masked off and the stored number is one-based. Example:
                        // 0x8005 gives imgNo 5 and wImgMiddle 4.
                        int imgNo = wMidImg & 0x7FFF;
                        if (imgNo > 0)
                        {
                            wImgMiddle = imgNo - 1;
                            // The area comes from byte 4 of the reference block plus one; byte 10
                            // gives area 11.
                            area_num = cMiddleFileIdx + 1;
                            area = area_num;
                            if (this.IsDefMapArea(area))
                            {
                                // The skip happens after every version-specific byte is read, so
                                // the next cell still starts at the right position.
                                continue;
                            }
                            // A set high bit marks a frame range whose length is the low seven
                            // bits. Example: flag 0x83 with wImgMiddle 4 marks obj11_000004.png
                            // through obj11_000006.png as true.
                            if ((cMiddleFlag & 128) > 0)
                            {
                                int num4 = cMiddleFlag & 127;
                                if (num4 > 0)
                                {
                                    wImgNoMiddle = num4;
                                    for (int m = wImgMiddle; m < wImgMiddle + wImgNoMiddle; m++)
                                    {
                                        // D6 pads the index to six digits, matching names such as
                                        // obj11_000004.png in the plists.
                                        string fileName = string.Format("obj{0}_{1:D6}.png", area_num, m);
                                        Dictionary<string, bool> diPars;
                                        if (!needChangeOffsetDic.TryGetValue(area_num, out diPars))
                                        {
                                            needChangeOffsetDic[area_num] = new Dictionary<string, bool>();
                                        }
                                        needChangeOffsetDic[area_num][fileName] = true;
                                    }
                                }
                            }
                        }

                        // imgNo 32767 gives wImgMiddle 32766, which is excluded along with cells
                        // that have no image.
                        if (wImgMiddle != -1 && wImgMiddle != 32766)
                        {
                            if (this.IsDefMapArea(area))
                            {
                                continue;
                            }
                            string fileName = string.Format("obj{0}_{1:D6}.png", area_num, wImgMiddle);
                            Dictionary<string, bool> diPars;
                            if (!needChangeOffsetDic.TryGetValue(area_num, out diPars))
                            {
                                needChangeOffsetDic[area_num] = new Dictionary<string, bool>();
                            }
                            bool isDef;
                            // The image is set to false only when it is absent, so a true set by
                            // any range in this map, including this cell's own range starting at
                            // wImgMiddle, is never downgraded.
                            if (!needChangeOffsetDic[area_num].TryGetValue(fileName, out isDef))
                            {
                                needChangeOffsetDic[area_num][fileName] = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        binaryReader.Close();
                        return;
                    }
                }
            }          
            
            binaryReader.Close();

            // Merging overwrites per name, so when several maps list the same image, the value
            // from the map loaded last wins.
            foreach (KeyValuePair<int, Dictionary<string, bool>> item0 in needChangeOffsetDic)
            {
                foreach (KeyValuePair<string, bool> item1 in item0.Value)
                {
                    Dictionary<string, bool> diPars;
                    if (!this.needChangeOffsetDic.TryGetValue(item0.Key, out diPars))
                    {
                        this.needChangeOffsetDic[item0.Key] = new Dictionary<string, bool>();
                    }
                    this.needChangeOffsetDic[item0.Key][item1.Key] = item1.Value;
                }
            }
        }
    }
}
