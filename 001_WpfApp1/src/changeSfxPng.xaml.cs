/*
 * Converts an input resource folder into a dev_h5 output tree through BackgroundWorker passes for
 * animation sheets, scene maps and the remaining folders. When the first combo entry is chosen,
 * these passes are chained anim, then scene, then resources. Animation plists are either copied
 * under new names with patched frame keys, or split by the external CallPython tool, regrouped,
 * repacked and corrected from placement files. Scene .map files are decoded into layer
 * dictionaries keyed "x,y", their atlases are cut into scene_temp, and the sprites are drawn into
 * 576 by 384 JPEG pieces. All steps share the path fields and dictionaries, so configs and paths
 * must be set before a worker starts.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;

namespace WpfApp1
{
    /// <summary>
    /// ChangeSfxPng.xaml 的交互逻辑
    /// </summary>
    public partial class ChangeSfxPng : Window
    {
        /// <summary>
        /// Static source whose token is handed to every Parallel.ForEach in this window; the loops
        /// only stop early if this token is cancelled.
        /// </summary>
        private static CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Group name under which the three folder boxes are stored and restored through Util,
        /// together with the keys "input", "outpath" and "input4".
        /// </summary>
        private string FolderName = "ChangeSfxPng";

        /// <summary>
        /// The anim folder under inPath; DoWork_Handler scans it for plists and DeletNoneed scans
        /// it again for orphan png and plist files.
        /// </summary>
        private string animDir;

        /// <summary>
        /// Input root from textBox1. Many output paths are built by string-replacing this prefix
        /// with outPath, so both must be set in the same pass before a worker runs.
        /// </summary>
        private string inPath;

        private string sceneDir;

        /// <summary>
        /// Output root whose meaning changes by pass: dev_h5 for animation and resource copying,
        /// dev_h5\scene for scene export. Each starter sets it again before its worker begins.
        /// </summary>
        private string outPath;

        private BackgroundWorker bgWorker;

        /// <summary>
        /// Progress counter reported through bgWorker. DoWork_Handler and OutSplitePng reset it to
        /// 0; SplitePngPack, ChangeEffect and GtaphicPng add to it.
        /// </summary>
        private int file_num;

        /// <summary>
        /// Map width in cells, read from the .map header by ReadMap and used by OutSplitePng to
        /// size the strips.
        /// </summary>
        private int relWidth;

        /// <summary>
        /// Map height in cells from the .map header; OutSplitePng turns it into the pixel height of
        /// each strip at 32 px per row.
        /// </summary>
        private int relHeight;

        /// <summary>
        /// Atlas plist path mapped to the first tile ID that needed it. GetPlistDic fills it while
        /// ReadMap runs, and SplitPlist cuts each listed atlas once.
        /// </summary>
        private Dictionary<string, int> plistDic = new Dictionary<string, int>();

        private string relMapName;

        private int miniMapHeight;

        private int miniMapWidth;

        /// <summary>
        /// Tile layer for the current map, keyed "x,y" with even x and y, filled from the first
        /// block of the .map file and drawn second by GtaphicPng.
        /// </summary>
        private Dictionary<string, MapTileInfo> tileDic = new Dictionary<string, MapTileInfo>();

        /// <summary>
        /// Layer read by GetMapInfo type 1 and drawn first in each strip; ReadMap replaces it with
        /// an empty dictionary for every map.
        /// </summary>
        private Dictionary<string, MapTileInfo> smtileDic = new Dictionary<string, MapTileInfo>();

        /// <summary>
        /// First object layer, keyed "x,y", filled from the per-cell block of the .map file.
        /// MoveObjects also compresses the sprites it refers to.
        /// </summary>
        private Dictionary<string, MapTileInfo> objectDic1 = new Dictionary<string, MapTileInfo>();

        /// <summary>
        /// Second object layer, keyed "x,y"; GtaphicPng draws it last, so it paints over all other
        /// layers.
        /// </summary>
        private Dictionary<string, MapTileInfo> objectDic2 = new Dictionary<string, MapTileInfo>();

        /// <summary>
        /// scene\objects under inPath, set by both scene starters.
        /// </summary>
        private string objectsPath;

        private string smtilesPath;

        private string tilesPath;

        /// <summary>
        /// scene_temp under the output root. Sprites cut from the scene atlases land here in the
        /// same relative layout as under sceneDir.
        /// </summary>
        private string lsPath;

        /// <summary>
        /// Official resource folder from textBox4; moved down into its scene subfolder when it has
        /// no tiles folder but does have one named scene.
        /// </summary>
        private string offcialPath;

        private string SceneResDownLoadPath = "http://h5test.example:8000/update/Scene/Scene";

        private Dictionary<string, Dictionary<string, int>> splitDic = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// One of three fixed integer tables filled by UILoaded when the window loads.
        /// </summary>
        private Dictionary<int, int> newToObjDic;

        private Dictionary<int, int> newToSmtilesDic;

        private Dictionary<int, int> newToTilesDic;

        private string mapName;

        /// <summary>
        /// Full paths of the .map files the scene worker goes through, in the order
        /// Directory.GetFiles returned them.
        /// </summary>
        private List<string> mapList;

        /// <summary>
        /// Maximum for the inner bar; ProgressChanged_Handler2 copies it into progressBar2 when it
        /// differs, and each step sets it to its own item count.
        /// </summary>
        private double max_num;
        /// <summary>
        /// Texts written by worker threads and shown on the labels at the next progress report;
        /// underscores are doubled before storing so the WPF Label shows them instead of treating
        /// them as access-key marks.
        /// </summary>
        private string showMes1;
        private string showMes2;

        /// <summary>
        /// Width of each output JPEG piece. At 48 px per cell in SavePng this is 12 cells, the
        /// readWidth used by outOneSplitePng.
        /// </summary>
        private int spWidth = 576;

        /// <summary>
        /// Height of each output JPEG piece, 12 rows of 32 px. OutSplitePng rounds the strip height
        /// up to a multiple of it.
        /// </summary>
        private int spHeight = 384;

        /// <summary>
        /// Map area (tileArea as a string) to atlas path pattern containing "%d". That "%d" is
        /// replaced by the sprite name to find a cut sprite, or by the atlas index to find a plist.
        /// </summary>
        private Dictionary<string, string> sceneAtlasFormatDic = new Dictionary<string, string>();

        /// <summary>
        /// Map area to the number of tile IDs per atlas; tileID divided by this value picks the
        /// atlas index in GetPlistDic.
        /// </summary>
        private Dictionary<string, int> sceneAtlasSplitDic = new Dictionary<string, int>();

        /// <summary>
        /// Map area to sprite name format. Loading turns "%06d" into "{0:D6}" so string.Format can
        /// fill it, e.g. ID 42 becomes 000042.
        /// </summary>
        private Dictionary<string, string> sceneSpriteFormatDic = new Dictionary<string, string>();

        /// <summary>
        /// Number of maps finished by DoWork_Handler2; ProgressChanged_Handler2 shows it on the
        /// outer bar.
        /// </summary>
        private int exIndex;

        /// <summary>
        /// Encoder settings with JPEG quality 40, built in MainLoad and used for every map piece.
        /// </summary>
        private EncoderParameters ep;

        /// <summary>
        /// JPEG codec found in MainLoad. When it stays null, outOneSplitePng saves with
        /// ImageFormat.Jpeg and without the quality setting.
        /// </summary>
        private ImageCodecInfo jpegICIinfo;

        /// <summary>
        /// mapbin folder under the scene output; ReadMap writes the first object layer JSON here.
        /// </summary>
        private string mapBinDirPath;

        /// <summary>
        /// mapbin2 folder; ReadMap writes the second object layer JSON here.
        /// </summary>
        private string mapBinDirPath2;

        /// <summary>
        /// matrix folder; ReadMap writes the per-cell flag grid here as name + "matrix.js".
        /// </summary>
        private string matrixDirPath;

        public ChangeSfxPng()
        {
            InitializeComponent();
            this.Title += Util.GetWebsiteStr();
        }

        /// <summary>
        /// Runs when the window loads: it restores the saved folders, fills the three fixed tables
        /// and prepares the JPEG encoder that map export needs.
        /// </summary>
        private void MainLoad(object sender, RoutedEventArgs e)
        {
            // Reads the folders with the same FolderName and keys that SaveVersions writes.
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev");
            textBox2.Text = Util.GetFolderPath(FolderName, "outpath");
            textBox4.Text = Util.GetFolderPath(FolderName, "input4");
            UILoaded();
            ep = new EncoderParameters();
            // Quality 40 on the 0 to 100 JPEG scale, applied to every piece saved by
            // outOneSplitePng.
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 40L);
            ImageCodecInfo[] imageEncoders = ImageCodecInfo.GetImageEncoders();
            jpegICIinfo = null;
            // Stops at the first encoder whose FormatDescription is exactly "JPEG".
            for (int i = 0; i < imageEncoders.Length; i++)
            {
                if (imageEncoders[i].FormatDescription.Equals("JPEG"))
                {
                    jpegICIinfo = imageEncoders[i];
                    break;
                }
            }
        }
        private void Helpclick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Folder picker for the input box. On cancel the box keeps its old text.
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dialog.SelectedPath;
            }
        }


        /// <summary>
        /// Folder picker for the output box; cancel leaves it unchanged.
        /// </summary>
        private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Folder picker for the official resource folder that both scene starters require.
        /// </summary>
        private void BtnOpenFileClicked4(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox4.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// On close the main window stored in Util.mainScene is shown again if set; the close
        /// itself is not cancelled.
        /// </summary>
        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        /// <summary>
        /// Resets both bars to 0 of 100 and clears the labels for either state. With true it hides
        /// the start button and combo so no second run starts while a worker is busy; false shows
        /// them again.
        /// </summary>
        public void SetProcedureState(bool state)
        {

            // max_num goes back to 100 here, so each pass must set its own count after calling
            // this.
            max_num = 100;
            this.progressBar1.Maximum = 100;
            this.progressBar1.Value = 0;
            this.LabelProgress1.Content = "0%";

            this.progressBar2.Maximum = 100;
            this.progressBar2.Value = 0;
            this.LabelProgress2.Content = "0%";

            this.lbMes1.Content = "";
            this.lbMes2.Content = "";


            if (state)
            {
                btnStart1.Visibility = Visibility.Hidden;
                cmbOut.Visibility = Visibility.Hidden;
                lbWait.Visibility = Visibility.Visible;
            }
            else
            {
                btnStart1.Visibility = Visibility.Visible;
                cmbOut.Visibility = Visibility.Visible;
                lbWait.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stores the three boxes so MainLoad can restore them; the starters call it after checking
        /// the folders.
        /// </summary>
        private void SaveVersions()
        {
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
            Util.SaveFolderPath(FolderName, "outpath", textBox2.Text);
            Util.SaveFolderPath(FolderName, "input4", textBox4.Text);
        }
           
        /// <summary>
        /// Combo index 0 runs all three passes in a chain, 1 animation only, 2 scenes only, 3
        /// resource copy only.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (cmbOut.SelectedIndex == 0)
            {
                // Base configs from the tools folder load first and the input's data_config
                // second, so entries in the input override the base entry by entry.
                this.InitSceneConfig();
                this.InitDevSceneConfig();
                OutAllClicked();
            }
            else if (cmbOut.SelectedIndex == 1)
            {
                BtnOutAnim();
            }
            else if (cmbOut.SelectedIndex == 2)
            {
                this.InitSceneConfig();
                this.InitDevSceneConfig();
                BtnOutScene();
            }
            else if (cmbOut.SelectedIndex == 3)
            {
                BtnOutRes();
            }
        }

        /// <summary>
        /// Starts the animation pass. Both folders must exist; the input's anim subfolder must
        /// exist too, or the worker fails in Directory.GetFiles and the error box appears.
        /// </summary>
        private void BtnOutAnim()
        {

            if (!Directory.Exists(this.textBox1.Text))
            {
                MessageBox.Show("请选择导入目录！");
                return;
            }
            if (!Directory.Exists(this.textBox2.Text))
            {
                MessageBox.Show("请选择导出目录！");
                return;
            }
       
            inPath = textBox1.Text;
            animDir = Path.Combine(inPath, "anim");
            // Output goes to dev_h5, and sheet folders keep their path below inPath.
            outPath = Path.Combine(textBox2.Text, "dev_h5");
            Util.CheckDir(outPath);

            SetProcedureState(true);
            IEnumerable<string> pnglist = from s in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                                          where s.ToLower().EndsWith(".png")
                                          select s;
            // Counts png files under the whole input root, not just anim, and doubles them because
            // ChangeEffect can report once for the plist and once for the png.
            progressBar1.Maximum = pnglist.Count() * 2;

            this.SaveVersions();


            // A new worker is built per run, so handlers from an earlier run are not attached to
            // it.
            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            // 定义各种事件触发时的处理方法
            // DoWork事件：调用RunWorkerAsync方法时触发，是在新的线程中执行，这样就不会占用主线程资源，使界面得以保持响应
            this.bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            // ProgressChanged事件：在调用ReportProgress函数后触发，传回进度值和用户自定义参数，并且这个事件可以通过UI进程直接操作UI元素（实际上是调用的 Invoke与 BeginInvoke方法）
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            // RunWorkerCompleted事件：当后台操作已完成、被取消或引发异常时，则 RunWorkerCompleted 事件会引发。
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);

            if (!this.bgWorker.IsBusy)
            {
                this.bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Updates the outer bar and labels for the animation and resource passes, using showMes1
        /// and showMes2 written by the worker.
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            this.lbMes1.Content = this.showMes1;
            this.lbMes2.Content = this.showMes2;
            this.progressBar1.Value = args.ProgressPercentage;

            // ProgressPercentage is the raw counter, not a percent. Dividing by the double Maximum
            // gives a fraction: 7 reports of 30 give 23.33.
            double progress1Val = args.ProgressPercentage * 100 / this.progressBar1.Maximum;//百分比
            progress1Val = Math.Round(progress1Val, 2);
            // Capped at 99.8 so the label never reads 100% before the completion handler runs.
            progress1Val = (progress1Val > 99.8) ? 99.8 : progress1Val;
            this.LabelProgress1.Content = progress1Val.ToString() + "%";
        }

        /// <summary>
        /// Restores the UI, then shows the base message of any worker exception or a success box.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            MessageBox.Show("运行成功", "消息");
        }

        /// <summary>
        /// Goes through every plist under animDir. Files for which Util.isEncrypt returns true are
        /// skipped. sfx sheets go to ChangeEffect, and other four-part names go to SplitePngPack.
        /// </summary>
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            file_num = 0;
            IEnumerable<string> pnglist = from s in Directory.GetFiles(animDir, "*.*", SearchOption.AllDirectories)
                                          where s.ToLower().EndsWith(".plist")
                                          select s;

            foreach (string file in pnglist)
            {
                if (Util.isEncrypt(file))
                {
                    continue;
                }
                string plistFile = Path.GetFileName(file);
                // Split on underscores, with the extension kept on the last part:
                // "sfx_fire_01.plist" gives ["sfx", "fire", "01.plist"].
                string[] countArr = plistFile.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                if (countArr[0] == "sfx")//单独的
                {
                    // Only sfx names with exactly three parts are renamed; other sfx plists are
                    // left alone.
                    if (countArr.Length == 3)
                    {
                        ChangeEffect(file, countArr);
                    }
                }
                else
                {
                    if (countArr.Length >= 4)
                    {
                        // "a_b_c_d.plist" gives "a_b_c_d_0.plist", the name used to tell whether
                        // this sheet was already split.
                        string plistName = countArr[0] + "_" + countArr[1] + "_" + countArr[2] + "_" + countArr[3].Replace(".plist", "") + "_0.plist";
                        string plistOutPath = Path.Combine(Path.GetDirectoryName(file), plistName);
                        // If that _0 plist already exists at the same place under outPath, the
                        // sheet counts as done and is skipped.
                        if (!File.Exists(plistOutPath.Replace(inPath, outPath)))
                        {
                            // Names with more than four parts pass the check above but are not
                            // split.
                            if(countArr.Length == 4)
                            {
                                SplitePngPack(file);
                            }                       
                        }
                    }
                }
            }
            // Runs after all sheets are processed. Under animDir it deletes every png without
            // a same-named plist, then every plist without a png.
            DeletNoneed(null);
        }

        /// <summary>
        /// Copies an sfx plist and its png into the output tree under a name with "_0_0_" inserted,
        /// then patches the copied plist. A target that already exists is left alone and not
        /// counted.
        /// </summary>
        private void ChangeEffect(string plistPath, string[] countArray1)
        {
            // The source folder with inPath replaced by outPath, so the output mirrors the input
            // layout.
            string outDir = Path.GetDirectoryName(plistPath).Replace(inPath, outPath);
            Util.CheckDir(outDir);

            // ["sfx", "fire", "01.plist"] gives "sfx_fire_0_0_01.plist"; the last part still
            // carries ".plist", so newName is a full file name.
            string newName = countArray1[0] + "_" + countArray1[1] + "_0_0_" + countArray1[2];

            string newPlistPath = Path.Combine(outDir, newName);
            if (File.Exists(plistPath) && !File.Exists(newPlistPath))
            {
                File.Copy(plistPath, newPlistPath);
                ChangePlisId(newPlistPath, newName);
                file_num++;
                bgWorker.ReportProgress(file_num);
            }
            string pngPath = plistPath.Replace(".plist", ".png");
            // The png copy gets the same new base name as the plist, so the renamed plist and png
            // stay a pair.
            string newPngPath = newPlistPath.Replace(".plist", ".png");
            if (File.Exists(pngPath) && !File.Exists(newPngPath))
            {
                File.Copy(pngPath, newPngPath);
                file_num++;
                bgWorker.ReportProgress(file_num);
            }
        }

        //修改plist的分辨率ID
        private void ChangePlisId(string plistPath, string newName)
        {
            // Rewrites the copied plist in place. Strings in the last child of the root dict that
            // contain "sfx_" become the new png name, and frame keys with four parts get "_0_0_"
            // inserted. Any exception leaves the file as copied.
            try
            {
                XDocument xDoc = XDocument.Load(plistPath);
                XElement xRoot = xDoc.Root;
                XElement xDict = xRoot.Element("dict");
                // Takes the children of the last element in the root dict, where the texture file
                // name string is looked for.
                var imgnameNodes3 = xDict.Elements().Last().Elements();

                if (imgnameNodes3 != null)//文件名字
                {
                    foreach (var item in imgnameNodes3)
                    {
                        if (item.Value.Contains("sfx_"))
                        {
                            item.Value = newName.Replace(".plist", ".png");
                        }
                    }
                }
                //实际数据
                var imgnameNodes = xDict.Element("dict").Elements();
                // A plist dict alternates key and value elements, so even positions are frame
                // names and odd positions are their detail dicts.
                int j = 0;
                foreach (var item in imgnameNodes)
                {
                    if (j % 2 == 0)//img名稱
                    {
                        string[] strArray = item.Value.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                        if (strArray.Length == 4)
                        {
                            // "sfx_fire_01_0001.png" becomes "sfx_fire_0_0_01_0001.png", matching
                            // the renamed sheet.
                            string newID = strArray[0] + "_" + strArray[1] + "_0_0_" + strArray[2] + "_" + strArray[3];
                            item.Value = newID;
                        }
                    }
                    j++;
                }
                xRoot.Save(plistPath);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Crops the png next to a plist to the extent of all frames in it, cut from the top-left
        /// corner, and writes it back to the same path. It does nothing when the plist yields a
        /// zero width or height.
        /// </summary>
        private void DisposPng(string plistPath)
        {
            //修改大小，去掉多余部分
            string pngPath = plistPath.Replace(".plist", ".png");
            if (File.Exists(pngPath))
            {
                int outWidth, outHeight;
                ReadPlistFile(plistPath, out outWidth, out outHeight);
                if (outWidth != 0 && outHeight != 0)
                {
                    string outPath = pngPath;
                    {
                        string outdir = Path.GetDirectoryName(outPath);
                        Util.CheckDir(outdir);
                    }
                    try
                    {
                        Bitmap outBitMap = new Bitmap(outWidth, outHeight);
                        Graphics sGrapics = Graphics.FromImage(outBitMap);
                        // Image.FromFile keeps the file locked, so the source is disposed before
                        // Save overwrites the same path.
                        Image oldImage = Image.FromFile(pngPath);
                        sGrapics.DrawImage(oldImage, new Rectangle(0, 0, outWidth, outHeight),
                           new Rectangle(0, 0, outWidth, outHeight), GraphicsUnit.Pixel);
                        oldImage.Dispose();
                        outBitMap.Save(outPath);
                        outBitMap.Dispose();
                        sGrapics.Dispose();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Returns the largest right and bottom edges over all frames in a plist, or 0 and 0 if
        /// parsing fails.
        /// </summary>
        private void ReadPlistFile(string path, out int outWidth, out int outHeight)
        {
            outWidth = 0;
            outHeight = 0;
            try
            {
                XDocument xDoc = XDocument.Load(path);
                XElement xRoot = xDoc.Root;
                XElement xDict = xRoot.Element("dict");

                //实际数据
                var imgnameNodes = xDict.Element("dict").Elements();
                int j = 0;
                string texture_source_size = string.Empty;//默认尺寸
                int maxWidth = 0;
                int maxHeight = 0;
                foreach (var item in imgnameNodes)
                {
                    if (j % 2 == 0)//img名稱
                    {
                        texture_source_size = item.Value;
                    }
                    else//详情
                    {
                        // key1 holds the text of the previous element, so when it reads "frame" or
                        // "rotated" the current element is that key's value.
                        string key1 = string.Empty;
                        int frame_x = 0;
                        int frame_y = 0;
                        int frame_w = 0;
                        int frame_h = 0;
                        foreach (var items in item.Elements())
                        {
                            if (key1 == "frame")
                            {
                                // "{{10,20},{30,40}}" loses its braces and splits into 10, 20, 30
                                // and 40 for x, y, w and h.
                                var dataStr = items.Value.Replace("{", "").Replace("}", "").Split(',');
                                if (int.TryParse(dataStr[0], out frame_x) && int.TryParse(dataStr[1], out frame_y)
                                    && int.TryParse(dataStr[2], out frame_w) && int.TryParse(dataStr[3], out frame_h))
                                {
                                }
                            }
                            else if (key1 == "rotated")
                            {
                                // Frame values are read before the rotated flag, so this relies on
                                // "frame" coming earlier in the same dict.
                                int width = 0;
                                int height = 0;
                                // A plist bool is an element named true or false. For a rotated
                                // frame the width and height are swapped: {{10,20},{30,40}}
                                // reaches x 50 and y 50 instead of 40 and 60.
                                if (items.Name.LocalName == "true")
                                {
                                    width = frame_x + frame_h;
                                    height = frame_y + frame_w;
                                }
                                else
                                {
                                    width = frame_x + frame_w;
                                    height = frame_y + frame_h;
                                }
                                if (width > maxWidth)
                                {
                                    maxWidth = width;
                                }
                                if (height > maxHeight)
                                {
                                    maxHeight = height;
                                }
                                // Cleared so a frame without its own "frame" entry adds nothing
                                // beyond the origin.
                                frame_x = 0;
                                frame_y = 0;
                                frame_w = 0;
                                frame_h = 0;
                            }
                            key1 = items.Value;
                        }
                    }
                    j++;
                }
                outWidth = maxWidth;
                outHeight = maxHeight;
            }
            catch (Exception)
            {

            }
        }

        private static bool IsTrue()
        {
            return true;
        }
        //直接使用一个分割图片
        private string GetPythonArgs(string file)
        {
            // Builds the CallPython argument string "function&&NormalSplit&&<folder>&&1" for
            // splitting an animation sheet; the path goes through Util.setBlank first.
            string function = "NormalSplit";
            string cachePath = file;
            Util.setBlank(ref cachePath);
            return "function&&" + function + "&&" + cachePath + "&&1";
        }

        private string GetPythonArgs2(string cName,string packPath, string outStr,int alpha)
        {
            // Argument string for packing one folder: the name, source folder, output folder and
            // alpha flag joined by "&&".
            string function = "Packer";
            string cachePath = packPath;
            Util.setBlank(ref cachePath);
            string outPath = outStr;
            Util.setBlank(ref outPath);
            return "function&&" + function + "&&" + cName + "&&" + cachePath + "&&" + outPath + "&&" + alpha;
        }

        //切图集
        private void SplitePngPack(string plistPath)
        {
            // Splits one sheet with CallPython, groups the resulting sprites by the first five
            // parts of their names, and packs each group into its own sheet under outPngPath with
            // up to eight at once. Each packed sheet then gets its plist offsets rewritten and its
            // png cropped.
            string plistName = Path.GetFileNameWithoutExtension(plistPath);
            string pngPath = plistPath.Replace(".plist", ".png");
            if (File.Exists(pngPath))
            {
                // Sheets for which Util.isGzipped returns true are skipped without a progress
                // report.
                if (Util.isGzipped(pngPath))
                {
                    return;
                }
                // Increments the shared counter; the local only holds the value to report.
                var file_num = ++this.file_num;
                bgWorker.ReportProgress(file_num);
                //图集输出路径
                string outPngPath = Path.GetDirectoryName(pngPath).Replace(inPath, outPath);
             
                string dirName = Path.GetFileNameWithoutExtension(pngPath);
                string dirPath = Path.GetDirectoryName(pngPath);
                // The temp folder sits beside the sheet and has its base name, e.g.
                // anim\x\a_b_c_d.png uses anim\x\a_b_c_d.
                string tempUnPackPath = Path.Combine(dirPath, dirName);
                string root_path = Environment.CurrentDirectory;
                //创建临时目录
                Util.CreateDir(tempUnPackPath);
         
                Util.CheckDir(outPngPath);
                //分割图集
                string cachePath1 = GetPythonArgs(tempUnPackPath);
                Process p = new Process();
                p.StartInfo.FileName = Path.Combine(root_path, "tools", "CallPython.exe");
                p.StartInfo.Arguments = cachePath1;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                // Standard output is read to the end before WaitForExit, so the child cannot block
                // on a full output pipe.
                string strOuput1 = p.StandardOutput.ReadToEnd();
             
                p.WaitForExit();
                p.Close();
                Dictionary<string, bool> packFile = new Dictionary<string, bool>();
                //滤除错误文件
                foreach (string item in from s in Directory.GetFiles(tempUnPackPath, "*.*", SearchOption.AllDirectories)
                                        where s.ToLower().EndsWith(".png")
                                        select s)
                {
                    // Only six-part sprite names are regrouped; other files stay in the temp
                    // folder and are deleted with it.
                    string[] countArr2 = Path.GetFileName(item).Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    if (countArr2.Length == 6)
                    {
                        // "a_b_c_d_e_0001.png" goes to the folder a_b_c_d_e beside the sheet, and
                        // all frames of one animation end up together.
                        string newName = countArr2[0] + "_" + countArr2[1] + "_" + countArr2[2] + "_" + countArr2[3] + "_" + countArr2[4];
                        string movePath = Path.Combine(dirPath, newName);
                        string movePath2 = Path.Combine(movePath, Path.GetFileName(item));
                        Util.CheckDir(movePath);
                        {
                            if (File.Exists(item) && !File.Exists(movePath2))
                            {
                                File.Move(item, movePath2);
                            }
                            // packFile is used as a set of group folders; the bool value carries
                            // no meaning.
                            if (!packFile.TryGetValue(movePath, out bool _))
                            {
                                packFile.Add(movePath, true);
                            }
                        }
                    }
                }

                string realPath = Path.Combine(tempUnPackPath, "Placements");
                if (!Directory.Exists(realPath))
                {
                    // Without a Placements folder the method ends here, before the temp folder is
                    // deleted and before any group is packed.
                    return;
                }
                {
                    foreach (string item in from s in Directory.GetFiles(realPath, "*.*", SearchOption.AllDirectories)
                                            where s.ToLower().EndsWith(".txt")
                                            select s)
                    {
                        string[] countArr2 = Path.GetFileName(item).Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                        if (countArr2.Length == 6)
                        {
                            // Placement text files follow the same six-part rule and go into a
                            // Placements folder inside their group.
                            string newName = countArr2[0] + "_" + countArr2[1] + "_" + countArr2[2] + "_" + countArr2[3] + "_" + countArr2[4];

                            string movePath = Path.Combine(dirPath, newName, "Placements");
                            string movePath2 = Path.Combine(movePath, Path.GetFileName(item));
                            Util.CheckDir(movePath);
                            if (!File.Exists(movePath2))
                            {
                                File.Move(item,movePath2);
                            }
                        }
                    }
                }
                try
                {
                    Directory.Delete(tempUnPackPath, recursive: true);
                }
                catch (Exception)
                {
                }                
                var cancelToken = cts.Token;
                // Packs each group in parallel, up to eight at once, each with its own CallPython
                // process.
                Parallel.ForEach(packFile, new ParallelOptions { MaxDegreeOfParallelism = 8, CancellationToken = cancelToken }, delegate (KeyValuePair<string, bool> item, ParallelLoopState state)
                 {
                     string packName3 = Path.GetFileName(item.Key);
                    // The label shows the group name, with underscores doubled for the WPF Label.
                    showMes2 = packName3.Replace("_", "__");
                    string cachePath2 = GetPythonArgs2(Path.GetFileName(item.Key),item.Key, outPngPath, 0);
                    Process p2 = new Process();
                    p2.StartInfo.FileName = Path.Combine(root_path, "tools", "CallPython.exe");
                    p2.StartInfo.Arguments = cachePath2;
                    p2.StartInfo.CreateNoWindow = true;
                    p2.StartInfo.UseShellExecute = false;
                    p2.StartInfo.RedirectStandardInput = true;
                    p2.StartInfo.RedirectStandardOutput = true;
                    p2.StartInfo.RedirectStandardError = true;
                    p2.Start();
                    // Standard error is drained as it comes, so a full pipe cannot block the tool.
                    p2.BeginErrorReadLine();
                    string strOuput2 = p2.StandardOutput.ReadToEnd();
                   
                    p2.WaitForExit();
                    p2.Close();

                     // The group path moved to the output tree with ".plist" added: group
                     // C:\in\anim\x\a_b_c_d_e, with outPath C:\out\dev_h5, gives
                     // C:\out\dev_h5\anim\x\a_b_c_d_e.plist.
                     string x = item.Key.Replace(inPath, outPath);
                     string placementPath = Path.Combine(item.Key, "Placements");
                     string newPlistPath = x + ".plist";
                     // Offsets are fixed before DisposPng crops the png, and both use the packed
                     // plist.
                     ChangePlist(newPlistPath, placementPath);
                     DisposPng(newPlistPath);
                     
                     {
                         if (Directory.Exists(item.Key))
                         {
                             // The group folder is deleted, together with its sprites and
                             // placements, once its sheet is done.
                             Directory.Delete(item.Key, true);
                         }
                     }
                    this.file_num++;
                    bgWorker.ReportProgress(this.file_num);
                 });                
            }
        }

        /// <summary>
        /// Loads a packed plist, lets check_plist_offset change the frames dict, and saves only
        /// when an offset key was seen. Parse errors leave the file untouched.
        /// </summary>
        private void ChangePlist(string plistPath, string offsetDir)
        {
            try
            {
                string conutName = Path.GetFileNameWithoutExtension(plistPath);
                XDocument xDoc = XDocument.Load(plistPath);
                XElement xRoot = xDoc.Root;
                XElement xDict = xRoot.Element("dict");
                if (check_plist_offset(from r in xDict.Element("dict").Elements() select r, offsetDir))
                {
                    xRoot.Save(plistPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs two passes over each frame's detail dict, and returns true once any offset key is
        /// found, even if its placement file is missing.
        /// </summary>
        private bool check_plist_offset(IEnumerable<XElement> enumerable, string offsetDir)
        {
            int count2 = 0;
            string json_name = "";
            bool changeState = false;
            try
            {              
                foreach (XElement item in enumerable.Descendants("dict"))
                {             
                    Console.WriteLine(item.Element("frame"));
                }
                foreach (XElement item2 in enumerable)
                {
                    if (count2 % 2 == 0)
                    {
                        // Even positions are frame names; they are kept to find the placement file
                        // for the next detail dict.
                        json_name = item2.Value;
                    }
                    else
                    {
                        string key = string.Empty;
                        string source = string.Empty;
                        int cx = 0;
                        int cy = 0;
                        bool sourceState = false;
                        bool offsetState = false;
                        foreach (XElement key_dir in item2.Elements())
                        {
                            if (key == "sourceColorRect")
                            {
                                // sourceColorRect "{{3,5},{30,40}}" stores cx 3 and cy 5, then is
                                // rewritten as "{{0,0},{30,40}}".
                                var sizeKey = key_dir.Value.Replace("{", "").Replace("}", "").Split(',');
                                int.TryParse(sizeKey[0], out cx);
                                int.TryParse(sizeKey[1], out cy);
                                // The {0:G} format on strings only inserts them, so width and
                                // height keep their text.
                                key_dir.Value = "{{0,0},{" + string.Format("{0:G},{1:G}", sizeKey[2], sizeKey[3]) + "}}";
                            }
                            key = key_dir.Value;
                        }
                        foreach (XElement key_dir in item2.Elements())
                        {
                            if (key == "offset")//修改偏移量
                            {
                                {
                                    //search offset file
                                    string offsetName = Path.GetFileNameWithoutExtension(json_name);
                                    // The placement file has the frame name without extension and
                                    // a .txt ending, e.g. a_0001.png uses Placements\a_0001.txt.
                                    string offsetPath = Path.Combine(offsetDir, offsetName + ".txt");
                                    if (File.Exists(offsetPath))
                                    {
                                        // Lines are split only on CRLF, so a file whose lines end
                                        // in a bare LF yields one entry and leaves the offset
                                        // unchanged.
                                        var offsetStr = File.ReadAllText(offsetPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                        if (offsetStr.Length >= 2)
                                        {
                                            if (int.TryParse(offsetStr[0], out int ofx) && int.TryParse(offsetStr[1], out int ofy))
                                            {
                                                // With cx 3, cy 5 and placement 10 and -2, the
                                                // offset becomes {13,-3}. The y sign is flipped
                                                // because offsets and placements measure y in
                                                // opposite directions in this code.
                                                key_dir.Value =  "{" + string.Format("{0:G},{1:G}", cx + ofx, -cy - ofy) + "}";
                                            }
                                        }
                                    }
                                }
                                changeState = true;
                            }
                            if (key == "frame")
                            {
                                var sizeKey = key_dir.Value.Replace("{", "").Replace("}", "").Split(',');
                                // Frame width and height are kept so that sourceSize can take the
                                // trimmed frame size.
                                string width = sizeKey[2];
                                string height = sizeKey[3];
                                source = "{" + string.Format("{0:G},{1:G}", width, height) + "}";
                            }
                            if (key == "sourceSize")
                            {
                                // source is the size of the frame seen earlier in this dict, or
                                // empty if no frame key came before sourceSize.
                                key_dir.Value = source;
                            }
                            key = key_dir.Value;
                        }
                    }
                    count2++;
                }
                return changeState;
            }
            catch (Exception)
            {
                return changeState;
            }
        }

        /// <summary>
        /// Deletes png files under animDir that have no same-named plist beside them, then plist
        /// files with no png. When showDic is not null, each deleted path is added to it.
        /// </summary>
        private void DeletNoneed(List<string> showDic)
        {
            //先删除不需要的图片，再删除不需要的文件
            foreach(var item in from s in Directory.GetFiles(animDir, "*.*", SearchOption.AllDirectories)
                         where s.ToLower().EndsWith(".png")
                         select s)
            {
                string plistPath = Path.Combine(Path.GetDirectoryName(item), Path.GetFileNameWithoutExtension(item) + ".plist");
                if (!File.Exists(plistPath))
                {
                    File.Delete(item);
                    if (showDic != null)
                    {
                        showDic.Add(item);
                    }                     
                }                
            }
            foreach (var item in from s in Directory.GetFiles(animDir, "*.*", SearchOption.AllDirectories)
                                 where s.ToLower().EndsWith(".plist")
                                 select s)
            {
                string plistPath = Path.Combine(Path.GetDirectoryName(item), Path.GetFileNameWithoutExtension(item) + ".png");
                if (!File.Exists(plistPath))
                {
                    File.Delete(item);
                    if (showDic != null)
                    {
                        showDic.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the three fixed integer tables when the window loads.
        /// </summary>
        private void UILoaded()
        {
            newToObjDic = new Dictionary<int, int>
            {
                {
                    1,
                    9998
                },
                {
                    2,
                    10023
                },
                {
                    3,
                    9228
                },
                {
                    4,
                    10061
                },
                {
                    5,
                    11195
                },
                {
                    6,
                    7750
                },
                {
                    7,
                    10054
                },
                {
                    8,
                    9918
                },
                {
                    9,
                    9066
                },
                {
                    10,
                    8013
                },
                {
                    13,
                    7031
                },
                {
                    14,
                    3647
                },
                {
                    15,
                    25
                },
                {
                    16,
                    4251
                },
                {
                    17,
                    5011
                },
                {
                    18,
                    10401
                },
                {
                    20,
                    7311
                },
                {
                    21,
                    16371
                },
                {
                    22,
                    10093
                },
                {
                    23,
                    4386
                },
                {
                    24,
                    10445
                },
                {
                    25,
                    19964
                },
                {
                    26,
                    5751
                },
                {
                    27,
                    11511
                },
                {
                    28,
                    10079
                },
                {
                    29,
                    8711
                },
                {
                    30,
                    4200
                },
                {
                    40,
                    1934
                },
                {
                    50,
                    2301
                },
                {
                    54,
                    2399
                }
            };
            newToSmtilesDic = new Dictionary<int, int>
            {
                {
                    1,
                    1275
                },
                {
                    2,
                    9914
                },
                {
                    3,
                    31703
                },
                {
                    4,
                    32912
                },
                {
                    5,
                    31302
                },
                {
                    6,
                    30723
                },
                {
                    7,
                    27024
                },
                {
                    8,
                    30082
                },
                {
                    9,
                    17991
                },
                {
                    11,
                    263
                },
                {
                    20,
                    30207
                },
                {
                    50,
                    30712
                }
            };
            newToTilesDic = new Dictionary<int, int>
            {
                {
                    1,
                    31774
                },
                {
                    2,
                    6296
                },
                {
                    3,
                    2653
                },
                {
                    4,
                    13534
                },
                {
                    5,
                    8549
                },
                {
                    6,
                    2368
                },
                {
                    7,
                    3310
                },
                {
                    8,
                    1215
                },
                {
                    10,
                    7013
                },
                {
                    50,
                    1481
                },
                {
                    54,
                    564
                }
            };
        }

        /// <summary>
        /// Scans frame names in a plist for the number after the first letters-digits-underscore
        /// run. If altId is a nonzero number, it returns the first such number divided by altId;
        /// otherwise it returns the largest number plus one, or 0 when none is found or parsing
        /// fails.
        /// </summary>
        private int ReadPlistFileCount(string path, string altId)
        {
            double maxNum = -1;
            try
            {
                XDocument xDoc = XDocument.Load(path);
                XElement xRoot = xDoc.Root;
                XElement xDict = xRoot.Element("dict");

                //实际数据
                var imgnameNodes = xDict.Element("dict").Elements();
                double frame_x = 0;
                double temp;
                if (!string.IsNullOrEmpty(altId) && double.TryParse(altId, out temp))
                {
                    frame_x = temp;
                }
                int j = 0;
                string texture_source_size = string.Empty;
                foreach (var item in imgnameNodes)
                {
                    if (j % 2 == 0)//img名稱
                    {
                        texture_source_size = item.Value;
                        // For "tile5_0012.png" the group captures "0012", read as 12.
                        Regex mc = new Regex(@"\D+\d+_(\d+)", RegexOptions.IgnoreCase);
                        string numStr = mc.Match(texture_source_size).Groups[1].Value;
                        if (!string.IsNullOrEmpty(numStr) && double.TryParse(numStr, out double useNum))
                        {
                            if (frame_x == 0)
                            {
                                if (useNum > maxNum)
                                {
                                    maxNum = useNum;
                                }
                            }
                            else
                            {
                                // With altId 5 that frame gives floor(12 / 5) = 2, and the scan
                                // stops at the first matching name.
                                return (int)Math.Floor(useNum / frame_x);
                            }
                        }
                    }                  
                    j++;
                }
            }
            catch (Exception)
            {

            }
            return (int)maxNum + 1;
        }

        //根据地图数据生成map
        private void ReadMap(string mapPath)
        {
            // Decodes one binary .map file into the layer dictionaries and the atlas list, then
            // writes the two object-layer JSON files and the cell matrix. BinaryReader reads the
            // numbers little-endian.
            BinaryReader br = new BinaryReader(new FileStream(mapPath, FileMode.Open));
            // The first 20 header bytes are skipped; then three UInt16 values follow: a format
            // value, the width in cells and the height in cells.
            br.ReadBytes(20);
            ushort _nw = br.ReadUInt16();
            ushort _nl = br.ReadUInt16();
            ushort _nh = br.ReadUInt16();
            br.ReadBytes(2);
            // A format value of 996 makes area fields two bytes wide instead of one in both blocks
            // below.
            ushort _nMapVs = _nw;
            relWidth = _nl;
            relHeight = _nh;
            // All per-map dictionaries are replaced, so nothing from the previous map is drawn or
            // cut again.
            tileDic = new Dictionary<string, MapTileInfo>();
            smtileDic = new Dictionary<string, MapTileInfo>();
            objectDic1 = new Dictionary<string, MapTileInfo>();
            objectDic2 = new Dictionary<string, MapTileInfo>();
            plistDic = new Dictionary<string, int>();
            splitDic = new Dictionary<string, Dictionary<string, int>>();
            MapBinData mapBinData1 = new MapBinData();
            mapBinData1.w = _nl;
            mapBinData1.h = _nh;
            var objData1 = mapBinData1.data;
            MapBinData mapBinData2 = new MapBinData();
            mapBinData2.w = _nl;
            mapBinData2.h = _nh;
            var objData2 = mapBinData2.data;
            int[][] array = new int[(int)_nh][];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = new int[(int)_nl];
            }
            // The tile block covers every second cell in both axes, column by column. Each record
            // is an area of 1 or 2 bytes plus a UInt16 ID, so 3 or 4 bytes.
            for (int j = 0; j < _nl; j += 2)
            {
                for (int k = 0; k < _nh; k += 2)
                {
                    ushort tileArea = 255;
                    if (_nMapVs == 996)
                    {
                        tileArea = br.ReadUInt16();
                    }
                    else
                    {
                        tileArea = br.ReadByte();
                    }
                    ushort tileId = br.ReadUInt16();
                    switch (tileArea)
                    {
                        // Area 255 or 65535 marks an empty cell. The continue skips to the next
                        // cell; the ID is already read, so the stream stays aligned.
                        case 255:
                        case 65535:
                            continue;
                    }
                    if (tileId != 65535)
                    {
                        string key = string.Format("{0},{1}", j, k);
                        MapTileInfo value = new MapTileInfo(j, k, 1, 1, tileArea, tileId, 0);
                        // Each even (x, y) is visited once, so Add never meets a duplicate key
                        // within one map.
                        tileDic.Add(key, value);
                        GetPlistDic(value);
                    }
                }
            }
            // The object block has one record per cell, column by column: three flag bytes, two
            // areas, two UInt16 IDs and five more bytes. That gives 18 bytes per cell in the 996
            // format and 16 otherwise.
            for (int x = 0; x < _nl; x++)
            {
                for (int y = 0; y < _nh; y++)
                {
                    byte cellFlag = br.ReadByte();
                    byte objFlag1 = br.ReadByte();
                    byte objFlag2 = br.ReadByte();
                    ushort objArea2 = 255;
                    ushort objArea1 = 255;
                    if (_nMapVs == 996)
                    {
                        // The second area comes before the first in the record.
                        objArea2 = br.ReadUInt16();
                        objArea1 = br.ReadUInt16();
                    }
                    else
                    {
                        objArea2 = br.ReadByte();
                        objArea1 = br.ReadByte();
                    }
                    ushort objId1 = br.ReadUInt16();
                    ushort objId2 = br.ReadUInt16();
                    // These fields are read only so that the next record starts at the right
                    // offset.
                    ushort type = br.ReadUInt16();
                    byte type1 = br.ReadByte();
                    ushort type2 = br.ReadUInt16();
                    string key2 = string.Format("{0},{1}", x, y);
                    switch (objArea1)
                    {
                        case 255:
                        case 65535:
                            break;
                        default:
                            if (objId1 != 65535)
                            {
                                MapTileInfo objInfo1 = new MapTileInfo(x, y, 1, 2, objArea1, objId1, objFlag1);
                                objectDic1.Add(key2, objInfo1);
                                GetPlistDic(objInfo1);
                                // Cell (3, 7) gets the key 30007. The value stores the area and
                                // the ID plus one.
                                int dataKey1 = x * 10000 + y;
                                objData1[dataKey1] = new List<int>(2)
                                {
                                    objArea1,
                                    objId1 +1
                                };
                            }
                            break;
                    }
                    switch (objArea2)
                    {
                        case 255:
                        case 65535:
                            break;
                        default:
                            if (objId2 != 65535)
                            {
                                MapTileInfo objInfo2 = new MapTileInfo(x, y, 1, 3, objArea2, objId2, objFlag2);
                                objectDic2.Add(key2, objInfo2);
                                GetPlistDic(objInfo2);
                                int dataKey2 = x * 10000 + y;
                                objData2[dataKey2] = new List<int>(2)
                                {
                                    objArea2,
                                    objId2 +1
                                };
                            }
                            break;
                    }
                    // The flag grid is stored row-major as array[y][x], while the file lists cells
                    // column by column.
                    array[y][x] = cellFlag;
                }
            }
            br.Close();
            // Output names use the lowercased map name, e.g. Town.map writes mapbin\town.json,
            // mapbin2\town.json and matrix\townmatrix.js.
            string textString = Path.Combine(mapBinDirPath, mapName.ToLower() + ".json");
            string json = JsonConvert.SerializeObject(mapBinData1, Newtonsoft.Json.Formatting.None);
            FileStream fs1 = new FileStream(textString, FileMode.Create);
            StreamWriter sw1 = new StreamWriter(fs1);
            sw1.WriteLine(json);
            sw1.Close();
            fs1.Close();
            string textString2 = Path.Combine(mapBinDirPath2, mapName.ToLower() + ".json");
            string json2 = JsonConvert.SerializeObject(mapBinData2, Newtonsoft.Json.Formatting.None);
            FileStream fs2 = new FileStream(textString2, FileMode.Create);
            StreamWriter sw2 = new StreamWriter(fs2);
            sw2.WriteLine(json2);
            sw2.Close();
            fs2.Close();
            string textString3 = Path.Combine(matrixDirPath, mapName.ToLower() + "matrix.js");
            string json3 = JsonConvert.SerializeObject(array, Newtonsoft.Json.Formatting.None);
            FileStream fs3 = new FileStream(textString3, FileMode.Create);
            StreamWriter sw3 = new StreamWriter(fs3);
            sw3.WriteLine(json3);
            sw3.Close();
            fs3.Close();
        }

        /// <summary>
        /// Starts the scene-only pass: it checks all three folders, sets the scene paths and lists
        /// every .map file directly in scene\map. DoWork_Handler2 still skips maps whose output
        /// folder exists.
        /// </summary>
        private void BtnOutScene()
        {
            if (!Directory.Exists(this.textBox1.Text))
            {
                MessageBox.Show("请选择导入目录！");
                return;
            }
            if (!Directory.Exists(this.textBox2.Text))
            {
                MessageBox.Show("请选择导出目录！");
                return;
            }
            if (!Directory.Exists(this.textBox4.Text))
            {
                MessageBox.Show("请选择官方资源目录！\r\n 缺少官方资源导出地图会出现黑屏!");
                return;
            }
            SetProcedureState(true);

            inPath = textBox1.Text;           
            sceneDir = Path.Combine(inPath, "scene");
            outPath = Path.Combine(textBox2.Text, "dev_h5", "scene");
            Util.CheckDir(outPath);
            // These paths are built with a backslash inside the string, matching the Windows
            // separators used everywhere else.
            objectsPath = Path.Combine(inPath, "scene\\objects");
            smtilesPath = Path.Combine(inPath, "scene\\smtiles");
            tilesPath = Path.Combine(inPath, "scene\\tiles");
            lsPath = Path.Combine(textBox2.Text, "scene_temp");
            offcialPath = textBox4.Text;
            // The official folder is taken as given unless it lacks tiles but has a scene
            // subfolder, which is then used.
            if (!Directory.Exists(Path.Combine(offcialPath, "tiles")) && Directory.Exists(Path.Combine(offcialPath, "scene")))
            {
                offcialPath = Path.Combine(offcialPath, "scene");
            }
            Util.CheckDir(lsPath);
            IEnumerable<string> mapIEnume = from s in Directory.GetFiles(Path.Combine(sceneDir, "map"), "*.*", SearchOption.TopDirectoryOnly)
                                            where s.ToLower().EndsWith(".map")
                                            select s;
            mapList = new List<string>();
            foreach(string item in mapIEnume)
            {
                mapList.Add(item);
            }

            SetProcedureState(true);           
            // Both bars start sized to the map count; the inner bar is later resized by each step
            // through max_num.
            max_num = mapList.Count;
            progressBar1.Maximum = mapList.Count;
            this.SaveVersions();

            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            // 定义各种事件触发时的处理方法
            // DoWork事件：调用RunWorkerAsync方法时触发，是在新的线程中执行，这样就不会占用主线程资源，使界面得以保持响应
            this.bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler2);
            // ProgressChanged事件：在调用ReportProgress函数后触发，传回进度值和用户自定义参数，并且这个事件可以通过UI进程直接操作UI元素（实际上是调用的 Invoke与 BeginInvoke方法）
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler2);
            // RunWorkerCompleted事件：当后台操作已完成、被取消或引发异常时，则 RunWorkerCompleted 事件会引发。
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler2);
            if (!this.bgWorker.IsBusy)
            {
                this.bgWorker.RunWorkerAsync();
            }
        }

        //更新进度条的方法
        private void ProgressChanged_Handler2(object sender, ProgressChangedEventArgs args)
        {
            // Updates the inner bar from the current step's count and the outer bar from exIndex,
            // the number of maps done.
            this.lbMes1.Content = this.showMes1;
            this.lbMes2.Content = this.showMes2;
            if (this.progressBar2.Maximum != max_num)
            {
                this.progressBar2.Maximum = max_num;
            }
            this.progressBar2.Value = args.ProgressPercentage;

            // With max_num 40 and 10 reports, the inner label reads 25%, capped at 99.98.
            double progress2Val = args.ProgressPercentage * 100 / this.progressBar2.Maximum;//内层百分比
            progress2Val = Math.Round(progress2Val, 2);
            progress2Val = (progress2Val > 99.98) ? 99.98 : progress2Val;
            this.LabelProgress2.Content = progress2Val.ToString() + "%";

            //外层
            this.progressBar1.Value = exIndex;
            // exIndex * 100 is an integer but Maximum is a double, so 1 of 3 maps gives 33.33.
            double progress1Val = exIndex * 100 / this.progressBar1.Maximum;//百分比
            progress1Val = Math.Round(progress1Val, 2);
            progress1Val = (progress1Val > 99.98) ? 99.98 : progress1Val;
            this.LabelProgress1.Content = progress1Val.ToString() + "%";
        }

        /// <summary>
        /// Ends the scene-only pass: it restores the UI and reports either the worker error or
        /// success.
        /// </summary>
        private void RunWorkerCompleted_Handler2(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            MessageBox.Show("导出完成!", "成功");
        }

        /// <summary>
        /// Creates the three output folders, exports each map not yet exported, and copies the
        /// minimaps at the end.
        /// </summary>
        private void DoWork_Handler2(object sender, DoWorkEventArgs args)
        {
            mapBinDirPath = System.IO.Path.Combine(outPath, "mapbin");
            Util.CheckDir(mapBinDirPath);
            mapBinDirPath2 = System.IO.Path.Combine(outPath, "mapbin2");
            Util.CheckDir(mapBinDirPath2);
            matrixDirPath = System.IO.Path.Combine(outPath, "matrix");
            Util.CheckDir(matrixDirPath);
            foreach (string item in mapList)
            {
                this.mapName = Path.GetFileNameWithoutExtension(item);
                // OutSplitePng creates map\<name> under the output, so a map that already has that
                // folder is skipped on a rerun.
                if (!Directory.Exists(Path.Combine(outPath, "map", mapName)))
                {
                    showMes2 = Path.GetFileName(item);
                    // The order matters. ReadMap fills the layer dictionaries and plistDic,
                    // SplitPlist writes the sprites to scene_temp, and only then can OutSplitePng
                    // draw them. MoveObjects takes this map's objects, since the next ReadMap
                    // starts a new objectDic1.
                    ReadMap(item);
                    SplitPlist(); 
                    OutSplitePng();
                    MoveObjects();
                   
                    exIndex += 1;
                }
            }
            MoveUiminimap();
        }

        /// <summary>
        /// Copies every jpg under scene\Mmap into the output Mmap folder, one file at a time,
        /// skipping files that already exist there.
        /// </summary>
        private void MoveUiminimap()
        {
            showMes2 = "压缩小地图";
            string uiMinimapDir = Path.Combine(sceneDir, "Mmap");
            string outMiniPath = Path.Combine(outPath, "Mmap");
            Util.CheckDir(outMiniPath);

            int file_num = 0;
            IEnumerable<string> pnglist = (from s in Directory.GetFiles(uiMinimapDir, "*.*", SearchOption.AllDirectories)
                                           where s.ToLower().EndsWith(".jpg")
                                           select s);

            this.max_num = pnglist.Count();
            var cancelToken = cts.Token;
            Parallel.ForEach(pnglist, new ParallelOptions { MaxDegreeOfParallelism = 1 ,CancellationToken= cancelToken }, delegate (string pngPath, ParallelLoopState state) 
            {
                string fileName = Path.GetFileName(pngPath);
                string outPath3 = Path.Combine(outMiniPath, fileName);
                showMes1 = fileName.Replace("_", "__");
                // Progress is reported before the existence check, so skipped files are counted
                // too.
                bgWorker.ReportProgress(++file_num);
                if (File.Exists(outPath3))
                {
                    return;
                }
                File.Copy(pngPath, outPath3, overwrite: true);
            });     
        }

        /// <summary>
        /// For each object in objectDic1 it finds the cut sprite in scene_temp and runs pngquant on
        /// it into the same relative path under outPath, up to four at once.
        /// </summary>
        private void MoveObjects()
        {
            showMes2 = "压缩objects";
            int file_num = 0;
            var cancelToken = cts.Token;
            Parallel.ForEach(this.objectDic1, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = cancelToken }, delegate (KeyValuePair<string, MapTileInfo> item, ParallelLoopState state)
            {
                string pngPath = string.Empty;
                var value = item.Value;
                string tempStr2 = value.tileArea.ToString();
                {
                    if (this.sceneSpriteFormatDic.TryGetValue(tempStr2, out string tempStr3))
                    {
                        // The sprite path is rebuilt the same way as in GetPlistDic, so a sprite
                        // cut there is found here.
                        string xmlFormat = string.Format(tempStr3, value.tileID);
                        if (sceneAtlasFormatDic.TryGetValue(tempStr2, out string tempStr4))
                        {
                            string spriteStr = tempStr4.Replace("%d", xmlFormat);
                            pngPath = Path.Combine(lsPath, spriteStr);
                        }
                    }
                }
                // Objects whose area is missing from either format table are skipped.
                if (string.IsNullOrEmpty(pngPath))
                {
                    return;
                }
                string outpath = pngPath.Replace(lsPath, outPath);
                // A missing sprite or an existing output file means no work and no progress
                // report.
                if (File.Exists(pngPath) && !File.Exists(outpath))
                {
                    Util.CheckDir(Path.GetDirectoryName(outpath));
                    showMes1 = Path.GetFileNameWithoutExtension(pngPath).Replace("_", "__");
                    bgWorker.ReportProgress(++file_num);
                    Pngquanta(pngPath, outpath);
                }
            });
        }

        /// <summary>
        /// Runs pngquant on one png. --force lets it overwrite, --speed=1 selects its slowest, most
        /// thorough setting, and --output names the target. Paths go through Util.setBlank first.
        /// </summary>
        private void Pngquanta(string inFile, string outFile)
        {
            string callArg = "--force --speed=1 --output ";
            string root_path = Environment.CurrentDirectory;
            string outFile2 = outFile;
            string inputFile = inFile;
            Util.setBlank(ref outFile2);
            Util.setBlank(ref inputFile);
            Process p = new Process();
            p.StartInfo.FileName = Path.Combine(root_path, "tools", "pngquant.exe");
            p.StartInfo.Arguments = callArg + outFile2 + " " + inputFile;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.Start();
            // Both outputs are drained, so a full pipe cannot block the tool.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            p.WaitForExit();
            p.Close();
        }

        /// <summary>
        /// Builds the argument string for cutting a scene atlas: NormalSplit on the atlas path
        /// without extension, flag 0, and the output folder.
        /// </summary>
        private string GetPythonArgs(string file, string outPath)
        {
            string function = "NormalSplit";
            var cachePath = file;
            Util.setBlank(ref cachePath);
            var cachePath2 = outPath;
            Util.setBlank(ref cachePath2);
            return "function&&" + function + "&&" + cachePath + "&&0&&" + cachePath2;
        }

        /// <summary>
        /// Cuts each atlas listed in plistDic into the matching folder under scene_temp with
        /// CallPython, up to four at once. It returns at once when the map needs no atlas.
        /// </summary>
        private void SplitPlist()
        {
            this.max_num = plistDic.Count();
            if (plistDic.Count() == 0)
            {
                return;
            }
            string root_path = Environment.CurrentDirectory;
            Util.setBlank(ref root_path);
            var cancelToken = cts.Token;
            int file_num = 0;
            Parallel.ForEach(plistDic, new ParallelOptions { MaxDegreeOfParallelism = 4 , CancellationToken= cancelToken }, delegate (KeyValuePair<string, int> file2, ParallelLoopState state)
            {
                showMes1 = Path.GetFileName(file2.Key);
                string plistName = Path.GetFileNameWithoutExtension(file2.Key);
                string curDir = Path.GetDirectoryName(file2.Key);
                // CallPython is given the atlas path without an extension, e.g. scene\tiles\12 for
                // scene\tiles\12.plist.
                string filePath = Path.Combine(curDir, plistName);
                string pngPath = filePath + ".png";
                // The output folder mirrors the atlas folder, with sceneDir replaced by
                // scene_temp.
                string outDir = curDir.Replace(this.sceneDir, this.lsPath);
                Util.CheckDir(outDir);
                if (File.Exists(pngPath))
                {
                    if (Util.isGzipped(pngPath))
                    {
                        return;
                    }
                    string cachePath = GetPythonArgs(filePath, outDir);
                    Process p = new Process();
                    p.StartInfo.FileName = Path.Combine(root_path, "tools", "CallPython.exe");
                    p.StartInfo.Arguments = cachePath;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();
                    // Output is read before WaitForExit so the child cannot stall on a full pipe.
                    string strOuput = p.StandardOutput.ReadToEnd();
                    Console.WriteLine("strOuput:" + strOuput);
                    p.WaitForExit();
                    p.Close();
                }
                bgWorker.ReportProgress(++file_num);
            });
        }

        /// <summary>
        /// Works out which atlas a tile or object needs and adds that plist to plistDic if its
        /// sprite has not been cut yet. Areas missing from any of the three tables are ignored.
        /// </summary>
        private void GetPlistDic(MapTileInfo mapInfo)
        {
            string tempStr1 = mapInfo.tileArea.ToString();
            if (sceneSpriteFormatDic.TryGetValue(tempStr1, out string tempStr2))
            {
                // For example, format "t{0:D6}" with ID 1234 gives "t001234", and atlas pattern
                // "tiles/%d" then gives the sprite path scene_temp\tiles/t001234; no extension is
                // added.
                string xmlFormat = string.Format(tempStr2, mapInfo.tileID);
                if(sceneAtlasFormatDic.TryGetValue(tempStr1, out string tempStr3))
                {
                    string spriteStr = tempStr3.Replace("%d", xmlFormat);
                    string outPngPath = Path.Combine(lsPath, spriteStr);
                    if (!File.Exists(outPngPath))
                    {                      
                        if(sceneAtlasSplitDic.TryGetValue(tempStr1, out int tempSplit))
                        {
                            string atlasStr = tempStr3;
                            // With a split of 100, ID 1234 picks atlas index 12, giving tiles/12
                            // and then the plist sceneDir\tiles/12.plist.
                            string atlasStr2 = atlasStr.Replace("%d", (mapInfo.tileID / tempSplit).ToString());
                            string xmlPath = Path.Combine(sceneDir, atlasStr2 + ".plist");
                            // Only existing plists are added, and only once; the first tile ID
                            // seen is kept.
                            if (!plistDic.TryGetValue(xmlPath, out int tempSplit2) && File.Exists(xmlPath))
                            {
                                plistDic.Add(xmlPath, mapInfo.tileID);
                            }
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Renders the current map as vertical strips, each 576 px wide and cut into 576 by 384
        /// JPEG pieces in map\&lt;name&gt; under the output.
        /// </summary>
        private void OutSplitePng()
        {
            this.file_num = 0;
            // GtaphicPng reports file_num / 100, so progress is counted in hundreds of cell
            // visits.
            this.max_num = relWidth * relHeight * 3 / 100;
            string outPath2 = Path.Combine(this.outPath, "map", this.mapName);
            Util.CreateDir(outPath2);
            // Height rounded up to whole pieces: 100 rows give 3200 px, and ceil(3200 / 384) = 9
            // pieces make 3456 px.
            int useHeight = (int)Math.Ceiling(relHeight * 32.0 / (double)spHeight) * spHeight;
            // One strip per 12 columns, rounded up: 150 columns give ceil(7200 / 576) = 13 strips.
            int rowCount = (int)Math.Ceiling(1.0 * relWidth * 48.0 / (double)spWidth);//每张图可以放几排
            for (int i = 0; i < rowCount; i++)
            {
                outOneSplitePng(useHeight, outPath2, rowCount, i);
            }
        }

        /// <summary>
        /// Draws one strip into a tall bitmap, then cuts it top to bottom into pieces named by
        /// piece and strip number.
        /// </summary>
        private void outOneSplitePng(int useHeight, string outPngDir, int row, int start)
        {
            Bitmap sBitmap = new Bitmap(spWidth, useHeight);
            Graphics sGraphic = Graphics.FromImage(sBitmap);
            // The strip's first column is start * 576 / 48 = start * 12. With these sizes it is
            // whole, so the branch below is skipped and count stays 0.
            double tempSt1 = 1.0 * (double)start * spWidth / 48.0;
            int count = -start * spWidth % 48;
            int startSize = (int)Math.Floor(tempSt1);
            int readWidth = 12;
            // For a partial start, one more column to the left is drawn and shifted by count. With
            // a width of 600, start 1 gives 12.5, so drawing starts at column 11 with a shift of
            // -72 px.
            if (tempSt1 != (double)startSize)
            {
                readWidth++;
                startSize--; 
                count -= 48;
            }
            GtaphicPng(sGraphic, startSize, 0, readWidth, relHeight, count);
            sGraphic.Dispose();
            showMes1 = string.Format("{0}/{1}", start + 1, row);
            string size = start.ToString().PadLeft(4, '0');
            int count2 = 0;
            int indexY = 0;
            while (indexY < useHeight)
            {                
                Bitmap outBitmap = new Bitmap(spWidth, spHeight);
                Graphics outGrapics = Graphics.FromImage(outBitmap);
                outGrapics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                outGrapics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                outGrapics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                outGrapics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                outGrapics.DrawImage(sBitmap, new System.Drawing.Rectangle(0, 0, spWidth, spHeight),
                                     new System.Drawing.Rectangle(0, indexY, spWidth, spHeight), GraphicsUnit.Pixel);
                // Piece 2 of strip 5 is saved as 0020005.jpg: three digits for the piece, then
                // four for the strip.
                string text = count2.ToString().PadLeft(3, '0') + size + ".jpg";
                string path = Path.Combine(outPngDir, text);
                //多线程问题，将jpg质量调低
                if (jpegICIinfo != null)//.Jpeg
                {
                    outBitmap.Save(path, jpegICIinfo, ep);//.Jpeg
                }
                else
                {
                    outBitmap.Save(path, ImageFormat.Jpeg);//.Jpeg
                }
                outGrapics.Dispose();
                outBitmap.Dispose();
                count2++;
                indexY += spHeight;
            }
            sBitmap.Dispose();
        }

        /// <summary>
        /// Draws four layers over the strip's cells in order: layer 1, tiles, first objects and
        /// second objects, each pass over the whole area, so later layers paint over earlier ones.
        /// Every cell visit counts toward progress, even an empty one.
        /// </summary>
        private void GtaphicPng(Graphics sGraphic, int startX, int startY, int useWidth, int useHeight, int cWidth)
        {
            for (int j = startY; j < startY + useHeight; j++)
            {
                for (int i = startX; i < startX + useWidth; i++)
                {
                    this.file_num++;
                    this.bgWorker.ReportProgress(this.file_num / 100);
                    MapTileInfo value = GetMapInfo(1, i, j);
                    if (value != null)
                    {
                        string pngPath = string.Empty;
                        string tempStr2 = value.tileArea.ToString();
                        {
                            if (this.sceneSpriteFormatDic.TryGetValue(tempStr2, out string tempStr3))
                            {
                                string xmlFormat = string.Format(tempStr3, value.tileID);
                                if (sceneAtlasFormatDic.TryGetValue(tempStr2, out string tempStr4))
                                {
                                    string spriteStr = tempStr4.Replace("%d", xmlFormat);
                                    pngPath = Path.Combine(lsPath, spriteStr);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(pngPath))
                        {
                            // Drawing positions are relative to the strip's first column, so
                            // column startX lands at x 0 plus the shift cWidth.
                            SavePng(pngPath, sGraphic, i - startX, j - startY, 1, cWidth);
                        }
                    }
                }
            }
            for (int l = startY; l < startY + useHeight; l++)
            {
                for (int k = startX; k < startX + useWidth; k++)
                {
                    this.file_num++;
                    this.bgWorker.ReportProgress(this.file_num / 100);
                    MapTileInfo mapTileInfo = GetMapInfo(2, k, l);
                    if (mapTileInfo != null)
                    {

                        string pngPath = string.Empty;
                        string tempStr2 = mapTileInfo.tileArea.ToString();
                        {
                            if (this.sceneSpriteFormatDic.TryGetValue(tempStr2, out string tempStr3))
                            {
                                string xmlFormat = string.Format(tempStr3, mapTileInfo.tileID);
                                if (sceneAtlasFormatDic.TryGetValue(tempStr2, out string tempStr4))
                                {
                                    string spriteStr = tempStr4.Replace("%d", xmlFormat);
                                    pngPath = Path.Combine(lsPath, spriteStr);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(pngPath))
                        {
                            SavePng(pngPath, sGraphic, k - startX, l - startY, 2, cWidth);
                        }
                    }
                }
            }
            for (int n = startY; n < startY + useHeight; n++)
            {
                for (int m = startX; m < startX + useWidth; m++)
                {
                    this.file_num++;
                    this.bgWorker.ReportProgress(this.file_num / 100);
                    MapTileInfo mapTileInfo2 = GetMapInfo(3, m, n);
                    if (mapTileInfo2 != null)
                    {
                        string pngPath = string.Empty;
                        string tempStr2 = mapTileInfo2.tileArea.ToString();
                        {
                            if (this.sceneSpriteFormatDic.TryGetValue(tempStr2, out string tempStr3))
                            {
                                string xmlFormat = string.Format(tempStr3, mapTileInfo2.tileID);
                                if (sceneAtlasFormatDic.TryGetValue(tempStr2, out string tempStr4))
                                {
                                    string spriteStr = tempStr4.Replace("%d", xmlFormat);
                                    pngPath = Path.Combine(lsPath, spriteStr);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(pngPath))
                        {
                            SavePng(pngPath, sGraphic, m - startX, n - startY, 3, cWidth);
                        }
                    }
                }
            }
            for (int y = startY; y < startY + useHeight; y++)
            {
                for (int x = startX; x < startX + useWidth; x++)
                {
                    this.file_num++;
                    this.bgWorker.ReportProgress(this.file_num / 100);
                    MapTileInfo mapTileInfo3 = GetMapInfo(4, x, y);
                    if (mapTileInfo3 != null)
                    {
                        string pngPath = string.Empty;
                        string tempStr2 = mapTileInfo3.tileArea.ToString();
                        {
                            if (this.sceneSpriteFormatDic.TryGetValue(tempStr2, out string tempStr3))
                            {
                                string xmlFormat = string.Format(tempStr3, mapTileInfo3.tileID);
                                if (sceneAtlasFormatDic.TryGetValue(tempStr2, out string tempStr4))
                                {
                                    string spriteStr = tempStr4.Replace("%d", xmlFormat);
                                    pngPath = Path.Combine(lsPath, spriteStr);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(pngPath))
                        {
                            SavePng(pngPath, sGraphic, x - startX, y - startY, 4, cWidth);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the cell "x,y" in the layer picked by oType: 1 smtileDic, 2 tileDic, 3
        /// objectDic1, 4 objectDic2. Any other value or a missing cell returns null.
        /// </summary>
        private MapTileInfo GetMapInfo(int oType, int x, int y)
        {
            string key = string.Format("{0},{1}", x, y);
            switch (oType)
            {
                case 1:
                    if (smtileDic.TryGetValue(key, out MapTileInfo value))
                    {
                        return value;
                    }
                    break;
                case 2:
                    if (tileDic.TryGetValue(key, out MapTileInfo value2))
                    {
                        return value2;
                    }
                    break;
                case 3:
                    if (objectDic1.TryGetValue(key, out MapTileInfo value3))
                    {
                        return value3;
                    }
                    break;
                case 4:
                    if (objectDic2.TryGetValue(key, out MapTileInfo value4))
                    {
                        return value4;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Draws one sprite file into the strip at the cell's position, at its own size. A missing
        /// file is skipped.
        /// </summary>
        private void SavePng(string filePath, Graphics sGraphic, int x, int y, int rType, int cWidth)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            Bitmap image = new Bitmap(filePath);
            // Type 1 sprites hang down from the cell's top edge at 32 px per row.
            int startY = y * 32;
            if (rType == 2)//tile
            {
                // Tiles are aligned so their bottom edge sits 64 px below the cell's top, matching
                // the two-cell step of the tile block. A 96 px tile at row 5 starts at y 128.
                startY = y * 32 - image.Height + 64;
            }
            else if (rType == 3 || rType == 4)// objects
            {
                // Objects are aligned so their bottom edge meets the bottom of their own 32 px
                // row.
                startY = y * 32 - image.Height + 32;
            }
            // The x position is 48 px per column plus the strip's shift.
            sGraphic.DrawImage(image, new System.Drawing.Rectangle(x * 48 + cWidth, startY, image.Width, image.Height),
                               new System.Drawing.Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
            image.Dispose();
        }

        /// <summary>
        /// Starts the full chain. It checks all three folders and runs the animation worker;
        /// WorkerCompletedAnim then starts the scene pass, and WorkerCompletedScene the resource
        /// pass.
        /// </summary>
        private void OutAllClicked()
        {
            if (!Directory.Exists(this.textBox1.Text))
            {
                MessageBox.Show("请选择导入目录！");
                return;
            }
            if (!Directory.Exists(this.textBox2.Text))
            {
                MessageBox.Show("请选择导出目录！");
                return;
            }
            if (!Directory.Exists(this.textBox4.Text))
            {
                MessageBox.Show("请选择官方资源目录！\r\n 缺少官方资源导出地图会出现黑屏!");
                return;
            }
            SetProcedureState(true);

            inPath = textBox1.Text;
            animDir = Path.Combine(inPath, "anim");
            outPath = Path.Combine(textBox2.Text, "dev_h5");
            Util.CheckDir(outPath);

            IEnumerable<string> pnglist = from s in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
                                          where s.ToLower().EndsWith(".png")
                                          select s;
            progressBar1.Maximum = pnglist.Count() * 2;

            this.SaveVersions();


            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            // 定义各种事件触发时的处理方法
            // DoWork事件：调用RunWorkerAsync方法时触发，是在新的线程中执行，这样就不会占用主线程资源，使界面得以保持响应
            this.bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            // ProgressChanged事件：在调用ReportProgress函数后触发，传回进度值和用户自定义参数，并且这个事件可以通过UI进程直接操作UI元素（实际上是调用的 Invoke与 BeginInvoke方法）
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            // RunWorkerCompleted事件：当后台操作已完成、被取消或引发异常时，则 RunWorkerCompleted 事件会引发。
            this.bgWorker.RunWorkerCompleted += WorkerCompletedAnim;

            if (!this.bgWorker.IsBusy)
            {
                this.bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Second link of the chain. An animation error stops the chain and restores the UI;
        /// otherwise it sets the scene paths and starts DoWork_Handler2.
        /// </summary>
        private void WorkerCompletedAnim(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                SetProcedureState(false);
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            //执行场景
            SetProcedureState(true);

            inPath = textBox1.Text;
            sceneDir = Path.Combine(inPath, "scene");
            outPath = Path.Combine(textBox2.Text, "dev_h5", "scene");
            Util.CheckDir(outPath);
            objectsPath = Path.Combine(inPath, "scene\\objects");
            smtilesPath = Path.Combine(inPath, "scene\\smtiles");
            tilesPath = Path.Combine(inPath, "scene\\tiles");
            lsPath = Path.Combine(textBox2.Text, "scene_temp");
            offcialPath = textBox4.Text;
            if (!Directory.Exists(Path.Combine(offcialPath, "tiles")) && Directory.Exists(Path.Combine(offcialPath, "scene")))
            {
                offcialPath = Path.Combine(offcialPath, "scene");
            }
            Util.CheckDir(lsPath);
            IEnumerable<string> mapIEnume = from s in Directory.GetFiles(Path.Combine(sceneDir, "map"), "*.*", SearchOption.TopDirectoryOnly)
                                            where s.ToLower().EndsWith(".map")
                                            select s;         
            mapList = new List<string>();
            // Unlike BtnOutScene, maps with an existing output folder are left out of the list, so
            // the outer bar counts only the maps still to export.
            foreach (string item in mapIEnume)
            {
                var fileName = Path.GetFileNameWithoutExtension(item);
                if (!Directory.Exists(Path.Combine(outPath, "map", fileName)))
                {
                    mapList.Add(item);
                }
            }
           
            SetProcedureState(true);
            max_num = mapList.Count;
            progressBar1.Maximum = mapList.Count;

            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            // 定义各种事件触发时的处理方法
            // DoWork事件：调用RunWorkerAsync方法时触发，是在新的线程中执行，这样就不会占用主线程资源，使界面得以保持响应
            this.bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler2);
            // ProgressChanged事件：在调用ReportProgress函数后触发，传回进度值和用户自定义参数，并且这个事件可以通过UI进程直接操作UI元素（实际上是调用的 Invoke与 BeginInvoke方法）
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler2);
            // RunWorkerCompleted事件：当后台操作已完成、被取消或引发异常时，则 RunWorkerCompleted 事件会引发。
            this.bgWorker.RunWorkerCompleted += WorkerCompletedScene;
            if (!this.bgWorker.IsBusy)
            {
                this.bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Third link: after a successful scene pass it points inPath and outPath back at the input
        /// root and dev_h5, then copies the remaining folders.
        /// </summary>
        private void WorkerCompletedScene(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                SetProcedureState(false);
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            inPath = textBox1.Text;
            outPath = Path.Combine(textBox2.Text, "dev_h5");
            SetProcedureState(true);      
            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            // 定义各种事件触发时的处理方法
            // DoWork事件：调用RunWorkerAsync方法时触发，是在新的线程中执行，这样就不会占用主线程资源，使界面得以保持响应
            this.bgWorker.DoWork += new DoWorkEventHandler(DoWorkRes);
            // ProgressChanged事件：在调用ReportProgress函数后触发，传回进度值和用户自定义参数，并且这个事件可以通过UI进程直接操作UI元素（实际上是调用的 Invoke与 BeginInvoke方法）
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler2);
            // RunWorkerCompleted事件：当后台操作已完成、被取消或引发异常时，则 RunWorkerCompleted 事件会引发。
            this.bgWorker.RunWorkerCompleted += WorkerCompletedRes;

            if (!this.bgWorker.IsBusy)
            {
                this.bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// End of the resource pass, used both by the chain and by BtnOutRes.
        /// </summary>
        private void WorkerCompletedRes(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            MessageBox.Show("导出完成!", "成功");
        }

        /// <summary>
        /// Starts the resource copy on its own. The folders are not checked here, so a missing
        /// input makes the worker fail and its error box appear.
        /// </summary>
        private void BtnOutRes()
        {          
            inPath = textBox1.Text;
            outPath = Path.Combine(textBox2.Text, "dev_h5");

            this.SaveVersions();
            SetProcedureState(true);


            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            // 定义各种事件触发时的处理方法
            // DoWork事件：调用RunWorkerAsync方法时触发，是在新的线程中执行，这样就不会占用主线程资源，使界面得以保持响应
            this.bgWorker.DoWork += new DoWorkEventHandler(DoWorkRes);
            // ProgressChanged事件：在调用ReportProgress函数后触发，传回进度值和用户自定义参数，并且这个事件可以通过UI进程直接操作UI元素（实际上是调用的 Invoke与 BeginInvoke方法）
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
            // RunWorkerCompleted事件：当后台操作已完成、被取消或引发异常时，则 RunWorkerCompleted 事件会引发。
            this.bgWorker.RunWorkerCompleted += WorkerCompletedRes;

            if (!this.bgWorker.IsBusy)
            {
                this.bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Copies each top-level folder of inPath except anim and scene into the output root, file
        /// by file. Files that already exist are not overwritten or counted.
        /// </summary>
        private void DoWorkRes(object sender, DoWorkEventArgs args)
        {
            string animPath = Path.Combine(inPath, "anim");
            string scenePath = Path.Combine(inPath, "scene");
            foreach (string dirStr in Directory.GetDirectories(inPath, "*.*", SearchOption.TopDirectoryOnly))
            {
                int tempNum = 0;
                if (dirStr.Contains(animPath) || dirStr.Contains(scenePath))
                {
                    continue;
                }
                var dirArry = Directory.GetFiles(dirStr, "*.*", SearchOption.AllDirectories);
                // The count restarts for each folder, so the bar shows progress within the current
                // folder.
                max_num = dirArry.Count();
                foreach (string item in dirArry)
                {
                    string outStr = item.Replace(inPath, outPath);
                    if (File.Exists(outStr))
                    {
                        continue;
                    }
                    Util.CheckDir(Path.GetDirectoryName(outStr));
                    File.Copy(item, outStr);
                    showMes2 = Path.GetFileName(item);
                    tempNum++;
                    bgWorker.ReportProgress(tempNum);
                }
            }
        }
        /// <summary>
        /// 初始化资源
        /// </summary>
        private void InitSceneConfig()
        {
            // Loads the three scene configs from the tools folder. For each, the plain file name
            // is used when present, otherwise the name with _996.
            string rootPath = Environment.CurrentDirectory;
            sceneAtlasFormatDic = new Dictionary<string, string>();
            string fileString = Path.Combine(rootPath, "tools", "sceneAtlasFormatConfigs_996.txt");
            string fileString2 = Path.Combine(rootPath, "tools", "sceneAtlasFormatConfigs.txt");
            if (File.Exists(fileString2))
            {
                fileString = fileString2;
            }
            if (File.Exists(fileString))
            {
                try
                {
                    StreamReader sr = File.OpenText(fileString);
                    string str = sr.ReadToEnd();
                    // A parse error leaves the table empty, so all areas are then ignored by
                    // GetPlistDic and the drawing code.
                    sceneAtlasFormatDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(str);
                    sr.Dispose();
                    sr.Close();
                    // Keys are copied first because assigning through the indexer while
                    // enumerating the same dictionary throws InvalidOperationException.
                    List<string> keyArr = new List<string>();
                    foreach (KeyValuePair<string, string> item in sceneAtlasFormatDic)
                    {
                        keyArr.Add(item.Key);
                    }
                    foreach (string key in keyArr)
                    {
                        if (sceneAtlasFormatDic.TryGetValue(key, out _))
                        {
                            // "scene/" is removed because the patterns are joined under sceneDir
                            // or scene_temp, which already stand for that level.
                            sceneAtlasFormatDic[key] = sceneAtlasFormatDic[key].Replace("scene/", "");
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            sceneAtlasSplitDic = new Dictionary<string, int>();
            string fileString3 = Path.Combine(rootPath, "tools", "sceneAtlasSplitConfigs_996.txt");
            string fileString4 = Path.Combine(rootPath, "tools", "sceneAtlasSplitConfigs.txt");
            if (File.Exists(fileString4))
            {
                fileString3 = fileString4;
            }
            if (File.Exists(fileString3))
            {
                try
                {
                    StreamReader sr2 = File.OpenText(fileString3);
                    string str2 = sr2.ReadToEnd();
                    sceneAtlasSplitDic = JsonConvert.DeserializeObject<Dictionary<string, int>>(str2);
                    sr2.Dispose();
                    sr2.Close();
                }
                catch (Exception)
                {
                }
            }
            sceneSpriteFormatDic = new Dictionary<string, string>();
            string fileString5 = Path.Combine(rootPath, "tools", "sceneSpriteFormatConfigs_996.txt");
            string fileString6 = Path.Combine(rootPath, "tools", "sceneSpriteFormatConfigs.txt");
            if (File.Exists(fileString6))
            {
                fileString5 = fileString6;
            }
            if (File.Exists(fileString5))
            {
                try
                {
                    StreamReader sr3 = File.OpenText(fileString5);
                    string str3 = sr3.ReadToEnd();
                    sceneSpriteFormatDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(str3);
                    sr3.Dispose();
                    sr3.Close();
                    List<string> keyArr2 = new List<string>();
                    foreach (KeyValuePair<string, string> item2 in sceneSpriteFormatDic)
                    {
                        keyArr2.Add(item2.Key);
                    }
                    foreach (string key2 in keyArr2)
                    {
                        if (sceneSpriteFormatDic.TryGetValue(key2, out _))
                        {
                            // "%06d" becomes "{0:D6}", so string.Format(format, 42) writes 000042
                            // where the config expects six digits.
                            sceneSpriteFormatDic[key2] = sceneSpriteFormatDic[key2].Replace("%06d", "{0:D6}");//D6
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads optional configs from data_config in the input folder and merges them into the
        /// tables entry by entry, replacing existing keys and adding new ones. It must run after
        /// InitSceneConfig, which creates new tables.
        /// </summary>
        private void InitDevSceneConfig()
        {
            string sceneConfigFile = Path.Combine(this.textBox1.Text, "data_config");
            string fileString = Path.Combine(sceneConfigFile, "sceneAtlasFormatConfigs.txt");
            if (File.Exists(fileString))
            {
                try
                {
                    StreamReader sr = File.OpenText(fileString);
                    var sceneAtlasFormatConfigs1 = JsonConvert.DeserializeObject<Dictionary<string, string>>(sr.ReadToEnd());
                    sr.Dispose();
                    sr.Close();
                    List<string> keyArr = new List<string>();
                    foreach (var item in sceneAtlasFormatConfigs1)
                    {
                        keyArr.Add(item.Key);
                    }
                    foreach (string key in keyArr)
                    {
                        if (sceneAtlasFormatConfigs1.ContainsKey(key))
                        {
                            // The same "scene/" stripping as for the base config, so merged
                            // entries resolve the same way.
                            sceneAtlasFormatConfigs1[key] = sceneAtlasFormatConfigs1[key].Replace("scene/", "");
                        }
                    }
                    foreach (KeyValuePair<string, string> item in sceneAtlasFormatConfigs1)
                    {
                        this.sceneAtlasFormatDic[item.Key] = item.Value;
                    }
                }
                catch (Exception)
                {
                }
            }
            string fileString2 = Path.Combine(sceneConfigFile, "sceneAtlasSplitConfigs.txt");
            if (File.Exists(fileString2))
            {
                try
                {
                    StreamReader sr = File.OpenText(fileString2);
                    var sceneAtlasSplitConfigs1 = JsonConvert.DeserializeObject<Dictionary<string, int>>(sr.ReadToEnd());
                    sr.Dispose();
                    sr.Close();
                    foreach (KeyValuePair<string, int> item in sceneAtlasSplitConfigs1)
                    {
                        this.sceneAtlasSplitDic[item.Key] = item.Value;
                    }
                }
                catch (Exception)
                {
                }
            }
            string fileString3 = Path.Combine(sceneConfigFile, "sceneSpriteFormatConfigs.txt");
            if (File.Exists(fileString3))
            {
                try
                {
                    StreamReader sr = File.OpenText(fileString3);
                    var sceneSpriteFormatConfigs1 = JsonConvert.DeserializeObject<Dictionary<string, string>>(sr.ReadToEnd());
                    sr.Dispose();
                    sr.Close();
                    List<string> keyArr = new List<string>();
                    foreach (var item in sceneSpriteFormatConfigs1)
                    {
                        keyArr.Add(item.Key);
                    }
                    foreach (string key in keyArr)
                    {
                        if (sceneSpriteFormatConfigs1.TryGetValue(key, out string value))
                        {
                            // The same "%06d" conversion as in the base sprite config.
                            sceneSpriteFormatConfigs1[key] = sceneSpriteFormatConfigs1[key].Replace("%06d", "{0:D6}");
                        }
                    }
                    foreach (KeyValuePair<string, string> item in sceneSpriteFormatConfigs1)
                    {
                        this.sceneSpriteFormatDic[item.Key] = item.Value;
                    }
                }
                catch (Exception)
                {                    
                }
            }
        }
    }
}
