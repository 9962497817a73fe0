/*
 * Batch-processes the images in a chosen input folder and writes the results under a chosen output
 * folder. It can scale PNGs onto one shared canvas or resize each one, clear or add a background
 * colour, convert images to PNG, renumber file names, and gather per-image offset text files into
 * one JSON file. Each long job follows the same path: a click handler copies the text-box values
 * into fields, resets and shows the progress grid with SetProcedureState, then starts a
 * BackgroundWorker. The worker reads those fields rather than the controls, reports a running file
 * count to the shared ProgressChanged_Handler, and its completed handler hides the grid and shows
 * a message. Offsets are text files in a Placements subfolder, named after each image, holding X
 * on the first line and Y on the second. Renaming, name formatting and JSON export run directly on
 * the UI thread and confirm through the fading message label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Application = System.Windows.Application;
using Image = System.Drawing.Image;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Formatting = Newtonsoft.Json.Formatting;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace WpfApp1
{
    /// <summary>
    /// WipeBlack.xaml 的交互逻辑
    /// </summary>
    public partial class WipeBlack : Window
    {
        /// <summary>
        /// Key under which Util stores and restores the last input and output paths for this
        /// window.
        /// </summary>
        private const string FolderName = "wipeBlack";
        /// <summary>
        /// One worker shared by both scaling modes; exType, set before RunWorkerAsync, decides
        /// which method its DoWork runs.
        /// </summary>
        private readonly BackgroundWorker _bgWorker;

        private string inPath;
        private int blackExtent;
        private string outPath;
        private string widgetSize;
        /// <summary>
        /// First number used when renaming; int.TryParse leaves it 0 when textStart is not a whole
        /// number.
        /// </summary>
        private int useIndex = 0;
        /// <summary>
        /// True while the explan panel is visible; MouseDown flips it on each click.
        /// </summary>
        private bool explainState = false;
        /// <summary>
        /// 1 runs ExChangeSize and 2 runs ChangePngSize; SizeWorkerHandler does nothing for any
        /// other value.
        /// </summary>
        private int exType = 0;
        /// <summary>
        /// Canvas half-size for ExChangeSize, written only by CalcPngMaxConsize before the parallel
        /// loop and then read by every iteration and by WriteOffsetFile.
        /// </summary>
        private int maxWidth = 0;
        private int maxHeight = 0;
        /// <summary>
        /// Starts the fade-out of the message panel 1.5 seconds after the most recent
        /// ShowMessageLable call.
        /// </summary>
        private System.Windows.Forms.Timer _timerMesTime;
        private BackgroundWorker blackWorker;
        private BackgroundWorker toPngWorker;
        /// <summary>
        /// 1 selects WipeBlackImage2 in BlackWorkerHandler; every other value, including the 2 set
        /// by the pink button, selects WipeBlackImage4.
        /// </summary>
        private int clearColor;
        /// <summary>
        /// Scaling and export use this field, while renaming (Util.MoveImage) uses
        /// Util.offsetDicName. All name the same folder.
        /// </summary>
        public static string offset_dir_name = "Placements";
        public const string Placements = "Placements";

        public WipeBlack()
        {
            InitializeComponent();
            AddToolTip();
            Title += Util.GetWebsiteStr();
            // Restores the saved paths into the boxes; the fields are filled from them here, and
            // each job re-reads the boxes before it starts.
            textBox1.Text = Util.GetFolderPath(FolderName,"input");
            textBox2.Text = Util.GetFolderPath(FolderName,"output");
            inPath = textBox1.Text;
            outPath = textBox2.Text;
            _timerMesTime = new System.Windows.Forms.Timer();
            _timerMesTime.Tick += new EventHandler(HandleTimeMes);
            _timerMesTime.Interval = 1500;

            // Progress reports carry a count of finished files, not a percentage;
            // ProgressChanged_Handler converts the count.
            _bgWorker = new BackgroundWorker();
            _bgWorker.WorkerReportsProgress = true;
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.DoWork += new DoWorkEventHandler(SizeWorkerHandler);
            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SizeWorkerCompleted);
            _bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged_Handler);
        }

        /// <summary>
        /// 视频教程说明
        /// </summary>
        private void Helpclick(object sender, EventArgs e)
        {
            // Opens the help video address through the shell's default handler.
            Process.Start("http://video-help.example:9999/shipin/tpgj.mp4");
        }
        /// <summary>
        /// 添加按钮说明
        /// </summary>
        private void AddToolTip()
        {
            btnChangeSize.ToolTip = "例如:怪物, 武器, 玩家模型";
            btnChangeSampSize.ToolTip = "例如:特效, 顶戴, 图标, UI";
            btn1.ToolTip = "一般不需要";
            btn2.ToolTip = "例如:斗笠";

        }

        /// <summary>
        /// Runs when the fade-out ends, so the panel is hidden only after its opacity has reached
        /// 0.
        /// </summary>
        private void AnimationHeightCompleted(object sender, EventArgs e)
        {
            mesShow.Visibility = Visibility.Hidden;

        }

        public void HandleTimeMes(Object myObject,
            EventArgs myEventArgs)
        {
            // Stopping first makes the timer fire once per message instead of every 1.5 seconds.
            _timerMesTime.Stop();
            var ani = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            ani.Completed += AnimationHeightCompleted;
            this.mesShow.BeginAnimation(OpacityProperty, ani);
        }

        private void ShowMessageLable(string str)
        {
            MessageLable.Content = str;
            // Starting from opacity 0 makes each new message fade in fully, even if an earlier
            // fade-out was cut short.
            this.mesShow.Opacity = 0;
            this.mesShow.Visibility = Visibility.Visible;
            var ani = new DoubleAnimation(0,1, new Duration(TimeSpan.FromSeconds(0.3)));
            this.mesShow.BeginAnimation(OpacityProperty, ani);
            // Stop then Start restarts the countdown, so a message shown soon after another still
            // stays up the full 1.5 seconds.
            _timerMesTime.Stop();
            _timerMesTime.Start();
        }

        /// <summary>
        /// 说明栏
        /// </summary>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (explainState)
            {
                explan.Visibility = Visibility.Hidden;
                explainState = false;
                return;
            }
            explan.Visibility = Visibility.Visible;
            explainState = true;

        }

        /// <summary>
        /// 选择文件夹
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            var result = dialog.ShowDialog();
            // Only OK changes the box; a cancelled dialog keeps the current path.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                textBox1.Text = dialog.SelectedPath;
            }
        }
        /// <summary>
        /// 导出路径
        /// </summary>
        private void BtnOutFileClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                textBox2.Text = dialog.SelectedPath;
            }
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // On close, brings the main window back if Util has one recorded.
            if (Util.mainScene != null)
            {
                Util.mainScene.Show();
            }
        }

        public void SetProcedureState(bool state)
        {
            // Progress is reset to zero whether the grid is being shown or hidden, so a new job
            // never starts from the last run's value.
            progressBar.Value = 0;
            LabelProgress.Content = "0%";
            if (state)
            {
                GridScale.Visibility = Visibility.Visible;
            }
            else
            {
                GridScale.Visibility = Visibility.Hidden;
            }
        }


       

        private void btncommand(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless both paths are filled in; DoEvents lets pending UI messages
            // run before the synchronous export blocks the UI thread.
            if (textBox1.Text.Length > 0 && textBox2.Text.Length > 0)
            {
                System.Windows.Forms.Application.DoEvents();
                // The type becomes the output name prefix, here giving equip_offest.txt.
                saveOffset(textBox1.Text.ToString(), textBox2.Text.ToString(), "equip");
            }
        }

        private void btncommand2(object sender, RoutedEventArgs e)
        {
            if (textBox1.Text.Length > 0 && textBox2.Text.Length > 0)
            {
                System.Windows.Forms.Application.DoEvents();
                saveOffset(textBox1.Text.ToString(), textBox2.Text.ToString(), "hair");
            }
        }


        /// <summary>
        /// Reads every .txt in input\Placements and builds a map from file name without extension
        /// to an object with x and y taken from its first two lines. It then writes that map as
        /// indented JSON to output\{type}_offest.txt.
        /// </summary>
        public void saveOffset(string input_path,string output_path, string type)
        {
            string outputFileName = Path.Combine(output_path, $"{type}_offest.txt");
            string clothes_offset_dir = Path.Combine(input_path, offset_dir_name);
            // A missing Placements folder stops the export before the old output file is deleted,
            // so that file stays as it was.
            if (!Directory.Exists(clothes_offset_dir))
            {
                MessageBox.Show("未找到"+ clothes_offset_dir, "错误");
                return;
            }
            var dicOffsets = new Dictionary<string, object>();
            DirectoryInfo folder = new DirectoryInfo(clothes_offset_dir);
            // The old file must go first, because FileMode.OpenOrCreate does not truncate, and a
            // shorter new JSON would otherwise leave old bytes at its end.
            if (File.Exists(outputFileName))
                File.Delete(outputFileName);
            string key = "";
            foreach (FileInfo file in folder.GetFiles("*.txt"))
            {
                key = System.IO.Path.GetFileNameWithoutExtension(file.FullName);
                // 读取txt中的内容

                StreamReader sr = new StreamReader(file.FullName, Encoding.Default);
                String line;
                int offsetX = 0;
                int offsetY = 0;
                int count = 0;
                // A new dictionary for each file, so entries never share their x and y values.
                Dictionary<string, int> subDic = new Dictionary<string, int>();
                while ((line = sr.ReadLine()) != null)
                {
                    if (count == 0)
                    {
                        // int.Parse throws on a non-numeric line, and the exception leaves the
                        // click handler with nothing written.
                        offsetX = int.Parse(line);
                    }
                    if (count == 1)
                    {
                        offsetY = int.Parse(line);
                    }
                    count++;
                    // From the second line onward the entry is removed and added again, so extra
                    // lines leave one entry. A file whose X and Y are both 0, or that has only one
                    // line, gets no entry. For example, "12\r\n-5" in 000001.txt gives "000001":
                    // {"x": 12, "y": -5}.
                    if (count > 1)
                    {
                        if (dicOffsets.ContainsKey(key)) dicOffsets.Remove(key);
                        if (offsetX != 0 || offsetY != 0)
                        {
                            subDic["x"] = offsetX;
                            subDic["y"] = offsetY;
                            dicOffsets.Add(key, subDic);
                        }
                    }
                }
                sr.Close();
            }
            FileStream fs1 = new FileStream(outputFileName, FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(fs1);
            // The nested Dictionary<string,int> values serialize as JSON objects inside the outer
            // object.
            var jsonStr = JsonConvert.SerializeObject(dicOffsets, Formatting.Indented);
            sw.WriteLine(jsonStr);
            sw.Close();
            fs1.Close();
            ShowMessageLable("修改完成");

        }

        /// <summary>
        /// 保存输入文件记录
        /// </summary>
        private void SaveTextChange(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            //缓存输入框的文件路径,保证下一次打开时输入框显示上一次保存图片的文件路径
            Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }

        /// <summary>
        /// 保存导出文件记录
        /// </summary>
        private void SaveOutPath(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Saves the output path on every edit, the same way the input box does.
            Util.SaveFolderPath(FolderName, "output", textBox2.Text);
        }

        /// <summary>
        /// 开线程:统一画布尺寸缩放
        /// </summary>
        private void ChangeSize(object sender, RoutedEventArgs e)
        {
            // Copies the UI values into fields because the worker thread reads the fields, not the
            // controls.
            inPath = textBox1.Text;
            outPath = textBox2.Text;
            widgetSize = textSize.Text;
            // Counts only top-level files whose lower-cased name ends in .png, the same set
            // ExChangeSize processes, so the bar's maximum matches the reports.
            IEnumerable<string> files = Directory.GetFiles(
                    inPath, "*.*", SearchOption.TopDirectoryOnly).
                Where(s => s.ToLower().EndsWith(".png"));

            progressBar.Maximum = files.Count();
            exType = 1;
            SetProcedureState(true);
            // If a run is already in progress, the click only resets the progress display and the
            // running job carries on.
            if (!_bgWorker.IsBusy)
                this._bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Same setup as ChangeSize, but exType 2 makes the worker resize each PNG on its own
        /// instead of placing all of them on a shared canvas.
        /// </summary>
        private void ChangeSampSize(object sender, RoutedEventArgs e)
        {
            inPath = textBox1.Text;
            outPath = textBox2.Text;
            widgetSize = textSize.Text;
            IEnumerable<string> files = Directory.GetFiles(
                    inPath, "*.*", SearchOption.TopDirectoryOnly).
                Where(s => s.ToLower().EndsWith(".png"));

            progressBar.Maximum = files.Count();
            exType = 2;
            SetProcedureState(true);
            if (!_bgWorker.IsBusy)
                this._bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Places every top-level PNG, scaled by the percent in widgetSize, on a canvas of
        /// 2×maxWidth by 2×maxHeight. It adds the image's own offset to the position and writes a
        /// new offset file that points at the shared anchor.
        /// </summary>
        private void ExChangeSize()
        {
            var offset_path = Path.Combine(inPath, offset_dir_name);
            var count = 0;
            // Text that is not a number skips all the work, and the worker still completes with
            // the "done" message.
            if (double.TryParse(widgetSize, out var xScale))
            {
                var inputDir = new DirectoryInfo(inPath);
                // The output folder is named after the input folder plus the scale: input
                // C:\in\hero at 50 gives outPath\hero_缩放50.
                var relOutPath = outPath + "\\" + inputDir.Name + "_缩放" + xScale.ToString();
                var outOffsetPath = Path.Combine(relOutPath, offset_dir_name);
                Util.CreateDir(relOutPath);
                Util.CreateDir(outOffsetPath);
                // The scale is entered as a percent, so 50 becomes 0.5.
                var oScale = (float)xScale / 100;
                IEnumerable<string> files = Directory.GetFiles(
                        inPath, "*.*", SearchOption.TopDirectoryOnly).
                    Where(s => s.ToLower().EndsWith(".png"));
                // Has to run before the loop, because every parallel iteration reads maxWidth and
                // maxHeight, and they must not change while the loop runs.
                CalcPngMaxConsize(files, oScale);
                var cts = new CancellationTokenSource();
                var token = cts.Token;

                // Up to 10 images are processed at once; each iteration makes its own Bitmap and
                // Graphics, and they share only the read-only size fields and the counter.
                ParallelOptions option = new ParallelOptions() { MaxDegreeOfParallelism = 10, CancellationToken = token };
                Parallel.ForEach<string>(files, option, (pngPath, state) =>
                {
                    int offsetX = 0;
                    int offsetY = 0;
                    if (Directory.Exists(offset_path))
                    {
                        var txtPath = Path.Combine(offset_path, Path.GetFileNameWithoutExtension(pngPath) + ".txt");
                        if (File.Exists(txtPath))
                        {
                            // The offset file holds X, then Y, on non-empty lines split by "\r\n".
                            // Missing or unparsable values stay 0.
                            string[] res = File.ReadAllText(txtPath, Encoding.Default)
                              .Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries); // 按换行切割字符串
                            int.TryParse(res.ElementAtOrDefault(0), out offsetX);
                            int.TryParse(res.ElementAtOrDefault(1), out offsetY);
                        }
                    }

                    // Splitting on inPath leaves the relative part with its leading separator:
                    // C:\in\a.png with inPath C:\in gives \a.png, which is appended straight to
                    // relOutPath.
                    string[] relFile = pngPath.Split(new string[] { inPath }, StringSplitOptions.RemoveEmptyEntries);
                    if (relFile[0] == string.Empty)
                        return;
                    // The output name is lower-cased, so \A.PNG is written as \a.png.
                    var oldfilePath = relOutPath + relFile[0].ToLower();
                    var destImg = new Bitmap(pngPath, false);
                    // Images 2 pixels or smaller on either side are copied unchanged and get no
                    // offset file.
                    if (destImg.Width <= 2 || destImg.Height <= 2)

                    {
                        File.Copy(pngPath, oldfilePath, true);
                    }
                    else
                    {
                        // Twice the scaled maximum on each side leaves room for the image on
                        // either side of the anchor at (maxWidth/2, maxHeight/2).
                        Bitmap result = new Bitmap(maxWidth * 2, maxHeight * 2);

                        Graphics g = Graphics.FromImage(result);

                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;//设置高质量插值法
                        g.SmoothingMode = SmoothingMode.HighQuality;//设置高质量,低速度呈现平滑程度
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality; //设置高质量,低速度呈现平滑程度
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        // Draw coordinates go through ScaleTransform, so dividing by oScale puts
                        // an image with zero offset at device position maxWidth/2. Example: two
                        // images of 200×100 with offset (-100,-80) at 50% give maxWidth 150,
                        // maxHeight 90, offX 150, offY 90; drawn at (50,10), which lands at (25,5)
                        // on a 300×180 canvas.
                        var offX = (int)(maxWidth / 2 / oScale);
                        var offY = (int)(maxHeight / 2 / oScale);
                        g.ScaleTransform(oScale, oScale);
                        // The input offset is added in source coordinates, so it is scaled
                        // together with the image.
                        g.DrawImage(destImg, new Rectangle(offX + offsetX, offY + offsetY, destImg.Width, destImg.Height), new Rectangle(0, 0, destImg.Width, destImg.Height), GraphicsUnit.Pixel);
                        result.Save(oldfilePath, ImageFormat.Png);
                        result.Dispose();
                        g.Dispose();

                        // Every processed image gets the same offset, -maxWidth/2 and
                        // -maxHeight/2, because all of them share one anchor position.
                        WriteOffsetFile( outOffsetPath, relFile[0]);
                    }
                    // Interlocked keeps the count correct across concurrent iterations;
                    // ReportProgress hands it to the UI thread, and the count does not follow file
                    // order.
                    _bgWorker.ReportProgress(Interlocked.Increment(ref count));
                    destImg.Dispose();

                });

            }
        }


        /// <summary>
        /// Builds the offset path by joining strings, so the leading separator in a relative name
        /// like \a.png makes it outOffsetPath\a.txt. Path.Combine with one element returns that
        /// string unchanged.
        /// </summary>
        private void WriteOffsetFile(string outOffsetPath, string fileName)
        {
            fileName = fileName.Replace(".png", ".txt");
            fileName = fileName.Replace(".PNG", ".txt");
            var txtPath = Path.Combine(new string[] { outOffsetPath + fileName });
            // For maxWidth 150 and maxHeight 90 this writes "-75\r\n-45"; both are even, so
            // halving is exact.
            var txtWriter = string.Format("-{0}\r\n-{1}", maxWidth / 2, maxHeight / 2);
            // FileMode.Create overwrites an offset file left by an earlier run.
            FileStream fs1 = new FileStream(txtPath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs1);
            sw.WriteLine(txtWriter);
            sw.Close();
            fs1.Close();

        }

        /// <summary>
        /// Finds the largest width + |offsetX| and height + |offsetY| over all the PNGs, scales
        /// both and rounds them up to even numbers. An empty list leaves both at 0.
        /// </summary>
        private void CalcPngMaxConsize(IEnumerable<string> pngList, float oScale)
        {
            var offset_path = Path.Combine(inPath, offset_dir_name);

            maxWidth = 0;
            maxHeight = 0;
            foreach (var pngPath in pngList)
            {
                // Each image is fully loaded only to read its size, and disposed at the end of the
                // iteration.
                var sourcerImg = new Bitmap(pngPath, false);
                int offsetX = 0;
                int offsetY = 0;
                if (Directory.Exists(offset_path))
                {
                    var txtPath = Path.Combine(offset_path, Path.GetFileNameWithoutExtension(pngPath) + ".txt");
                    if (File.Exists(txtPath))
                    {
                        string[] res = File.ReadAllText(txtPath, Encoding.Default)
                          .Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries); // 按换行切割字符串
                        int.TryParse(res.ElementAtOrDefault(0), out offsetX);
                        int.TryParse(res.ElementAtOrDefault(1), out offsetY);
                    }
                }

                // Absolute values reserve room for an offset in either direction, since the canvas
                // extends equally on both sides of the anchor.
                var absOffsetX = Math.Abs(offsetX);
                var absOffsetY = Math.Abs(offsetY);
                var newWidth = sourcerImg.Width + absOffsetX;
                var newHeight = sourcerImg.Height + absOffsetY;
                if (newWidth > maxWidth)
                    maxWidth = newWidth;
                if (newHeight > maxHeight)
                    maxHeight = newHeight;
                sourcerImg.Dispose();
            }

            // The cast truncates: 301 at 0.5 becomes 150 and stays even, while 303 becomes 151 and
            // is then raised to 152.
            maxWidth = (int)(maxWidth * oScale);
            maxHeight = (int)(maxHeight * oScale);
            if (maxWidth % 2 != 0)
                maxWidth += 1;
            if (maxHeight % 2 != 0)
                maxHeight += 1;
        }


        private void SizeWorkerHandler(object sender, DoWorkEventArgs args)
        {
            if (exType == 1)
            {
                ExChangeSize();
                return;
            }
            if (exType == 2)
            {
                ChangePngSize();
                return;
            }


        }

        /// <summary>
        /// The count is turned into a percent of progressBar.Maximum, which is a double, so 1 of 3
        /// gives 33.33 and is shown as "33.33%". The value is capped at 100, and the format pads
        /// single digits, so 5 shows as "05.00%".
        /// </summary>
        private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
        {
            progressBar.Value = args.ProgressPercentage;
            var result = args.ProgressPercentage * 100 / progressBar.Maximum;
            result = Math.Round(result, 2) > 100 ? 100 : Math.Round(result, 2);
            var resultext = string.Format("{0:00.00}%", result);
            LabelProgress.Content = resultext;

        }


        /// <summary>
        /// Runs on the UI thread. Error holds any exception thrown in DoWork; this handler shows
        /// its Message directly, while the other completed handlers unwrap it with
        /// GetBaseException.
        /// </summary>
        private void SizeWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            SetProcedureState(false);
            if (args.Error != null)
            {
                System.Windows.MessageBox.Show(args.Error.Message, "错误");
                return;
            }
            System.Windows.MessageBox.Show("导出完成");

        }

        /// <summary>
        /// Resizes each top-level PNG to the given percent on its own, without a shared canvas.
        /// Each offset is moved by half of the image's new size and written to a mirrored
        /// Placements folder.
        /// </summary>
        private void ChangePngSize()
        {
            if (double.TryParse(widgetSize, out var xScale))
            {
                var inputDir = new DirectoryInfo(inPath);
                var outputDir = outPath + "\\" + inputDir.Name + "_缩放" + xScale.ToString();
                var inOffsetPath = Path.Combine(inPath, offset_dir_name);
                var outOffsetPath = Path.Combine(outputDir, offset_dir_name);
                Util.CreateDir(outputDir);
                IEnumerable<string> files = Directory.GetFiles(
                        inPath, "*.*", SearchOption.TopDirectoryOnly).
                    Where(s => s.ToLower().EndsWith(".png"));
                // Set for each image before its offset file is read, so each offset uses that
                // image's own new size.
                int halfXScale = 0;
                int halfYScale = 0;
                foreach (var file in files)
                {
                    string[] relFile = file.Split(new string[] { inPath }, StringSplitOptions.RemoveEmptyEntries);
                    if (relFile[0] == string.Empty)
                        continue;
                    var newPath = outputDir + relFile[0];
                    var img = Image.FromFile(file);
                    // The cast truncates: 200×100 at 50 gives 100×50, and a 1-pixel side at 50
                    // gives 0.
                    var exWidth = (int)(img.Width * xScale / 100);
                    var exHeight = (int)(img.Height * xScale / 100);
                    halfXScale = exWidth / 2;
                    halfYScale = exHeight / 2;


                    // An image whose scaled side is 0 is copied unchanged, but its offset is still
                    // shifted using the zero half-sizes.
                    if (exWidth == 0 || exHeight == 0)
                    {
                        System.IO.File.Copy(file, newPath, true);
                    }
                    else
                    {
                        // GetThumbnailImage requires an abort callback; IsTrue is passed to fill
                        // that argument.
                        Image.GetThumbnailImageAbort dummyCallBack = new Image.GetThumbnailImageAbort(
                           IsTrue);
                        Image newImage = img.GetThumbnailImage(exWidth, exHeight,
                                                               dummyCallBack, IntPtr.Zero);
                        newImage.Save(newPath, ImageFormat.Png);

                    }
                    // Image.FromFile keeps the source file open until disposed, so it is released
                    // before moving to the next file.
                    img.Dispose();
                    img = null;
                    string name = Path.GetFileNameWithoutExtension(file);

                    string tipPath = Path.Combine(inOffsetPath, name + ".txt");

                    if (File.Exists(tipPath))
                    {
                        // The output offset folder is created only when the image actually has an
                        // offset file.
                        Util.CheckDir(outOffsetPath);
                        string outTipPath = Path.Combine(outOffsetPath, name + ".txt");

                        string ResPre = String.Empty;
                        string[] Res = File.ReadAllText(tipPath, Encoding.Default)
                            .Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries); // 按换行切割字符串
                        // Offset files with fewer than two non-empty lines get no output. A value
                        // that fails to parse is left out, which shifts the other value onto the
                        // first line.
                        if (Res.Length >= 2)
                        {
                            // The full-width minus sign is turned into an ASCII minus so negative
                            // values still parse.
                            string preoffset_X = Res[0].Replace("－", "-");
                            string preoffset_Y = Res[1].Replace("－", "-");
                            if (double.TryParse(preoffset_X, out var dreoffset_x))
                            {
                                // Original offsets are only shifted, not scaled: a 100×50 result
                                // turns "-30\r\n-20" into "20\r\n5".
                                double exreoffset_x = dreoffset_x + halfXScale;
                                ResPre += exreoffset_x.ToString() + "\r\n";
                            }

                            if (int.TryParse(preoffset_Y, out var reoffset_y))
                            {
                                double exreoffset_x = reoffset_y + halfYScale;
                                ResPre += exreoffset_x.ToString() + "\r\n";
                            }

                            FileStream fs1 = new FileStream(outTipPath, FileMode.Create);
                            StreamWriter sw = new StreamWriter(fs1);
                            // WriteLine adds one more line break after the trailing "\r\n" already
                            // in ResPre.
                            sw.WriteLine(ResPre);
                            sw.Close();
                            fs1.Close();
                        }
                    }
                }

            }
            else
            {
                MessageBox.Show("缩放值错误", "错误");
            }
        }
        private static bool IsTrue()
        {
            return true;
        }
        private void ChangeNameClicked(object sender, RoutedEventArgs e)
        {

            inPath = textBox1.Text;
            // Renaming starts at this number; text that is not a whole number starts it at 0.
            int.TryParse(textStart.Text, out useIndex);
            IEnumerable<string> files = Directory.GetFiles(
                    inPath, "*.*", SearchOption.TopDirectoryOnly).
                Where(s => s.ToLower().EndsWith(".bmp") || s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".jpeg"));
            // Only top-level bmp, png, jpg and jpeg files are renumbered.
            if (files.Count() == 0)
            {
                MessageBox.Show("文件夹内没有图片", "错误");
                return;
            }
            // Names are given in the order GetFiles returns the files. Two passes avoid clashes
            // when a new name matches another file's current name, for example when 000002.png
            // must become 000001.png while 000001.png still exists.
            var nowIndex = useIndex;
            foreach (var file in files)
            {
                try
                {
                    // Six digits with leading zeros: starting at 5 gives temp_000005.png and
                    // finally 000005.png; numbers above 999999 simply get longer.
                    string addZero = String.Format("{0:D6}", nowIndex);
                    string ext = Path.GetExtension(file);
                    var temFileName = "temp_" + addZero + ext;

                    Util.MoveImage(file, temFileName);

                }
                catch (Exception)
                {
                }
                // The number goes up even when a move fails, so a failed file leaves a gap in the
                // sequence.
                nowIndex++;
            }


            // The second pass scans subfolders too. Any file whose name contains temp_ loses it,
            // and an existing file already holding the final name is deleted first.
            foreach (var fileName in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories))
            {
                var newFileName = Path.GetFileName(fileName);
                if (newFileName.Contains("temp_"))
                {
                    var olderFileName = newFileName.Replace("temp_", "");
                    var combineOldFileName = Path.Combine(Path.GetDirectoryName(fileName), olderFileName);
                    if (File.Exists(combineOldFileName))
                        File.Delete(combineOldFileName);
                    if (fileName != combineOldFileName)
                        File.Move(fileName, combineOldFileName);
                }
            }

            ShowMessageLable("重置图片名完成");

        }

        /// <summary>
        /// 图片文件名统一改成六位大写或小写
        /// </summary>
        private void FormatNameClicked(object sender, RoutedEventArgs e)
        {
            // Util does the renaming, and the message is shown once it returns.
            Util.SetDirNameBits(textBox1.Text);
            ShowMessageLable("改六位小写完成");
        }




        /// <summary>
        /// 清除背景为粉红色
        /// </summary>
        private void PinkClicked(object sender, RoutedEventArgs e)
        {
            // 2 selects the WipeBlackImage4 branch in BlackWorkerHandler.
            clearColor = 2;
            ClearPngColor();
        }

        /// <summary>
        /// 清除背景为黑色纯色
        /// </summary>
        private void BlackClicked(object sender, RoutedEventArgs e)
        {
            // 1 selects the WipeBlackImage2 branch in BlackWorkerHandler.
            clearColor = 1;
            ClearPngColor();
        }

        /// <summary>
        /// 开新线程处理背景
        /// </summary>
        private void ClearPngColor()
        {
            inPath = textBox1.Text;
            outPath = textBox2.Text;
            // The background tolerance comes from blackNum and stays 0 when the text is not a
            // whole number.
            int.TryParse(blackNum.Text, out blackExtent);
            SetProcedureState(true);
            var allfile = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories);
            // Every file in every subfolder is counted, because the worker reports one step for
            // each file, copied files included.
            progressBar.Maximum = allfile.Count();

            // A new worker is made on each click, so the IsBusy check below always passes.
            blackWorker = new BackgroundWorker();
            blackWorker.WorkerReportsProgress = true;
            blackWorker.WorkerSupportsCancellation = true;
            blackWorker.DoWork += new DoWorkEventHandler(BlackWorkerHandler);
            blackWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BlackWorkerCompleted);
            blackWorker.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged_Handler);
            if (!blackWorker.IsBusy)
                this.blackWorker.RunWorkerAsync();
        }




        /// <summary>
        /// 开线程处理背景颜色
        /// </summary>
        private void BlackWorkerHandler(object sender, DoWorkEventArgs args)
        {

            // Mirrors the input tree under outPath\<input folder name>; replacing inPath inside
            // each full path maps every file to its place there.
            string outPutPath = Path.Combine(outPath, Path.GetFileName(inPath));
            Util.CreateDir(outPutPath);
            var dirs = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories);
            int count = 0;
            foreach (var data in dirs)
            {
                var newFileName = data.Replace(inPath, outPutPath);
                var ex = Path.GetExtension(data);
                var exName = ex ?? "";
                var extFlag = exName.ToLower();
                if (extFlag == ".bmp" || extFlag == ".jpg" || extFlag == ".jpeg" || extFlag == ".png")
                {
                    try
                    {
                        Util.CheckDir(Path.GetDirectoryName(newFileName));
                        // Every supported image is written as .png whatever its original
                        // extension.
                        var newTrueFileName = newFileName.Replace(exName, ".png");
                        if (clearColor == 1)
                        {
                            ImageLibraries.WipeBlackImage2(data, newTrueFileName, blackExtent);
                        }
                        else
                        {
                            ImageLibraries.WipeBlackImage4(data, newTrueFileName, blackExtent);
                        }
                    }
                    catch (Exception)
                    {

                        Util.CheckDir(Path.GetDirectoryName(newFileName));
                        System.IO.File.Copy(data, newFileName, true);
                    }

                }
                else
                {
                    Util.CheckDir(Path.GetDirectoryName(newFileName));
                    System.IO.File.Copy(data, newFileName, true);
                }

                // Counted for every file, images and copies alike, so the count reaches
                // progressBar.Maximum.
                count++;
                blackWorker.ReportProgress(count);
            }
        }

        private void BlackWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {

            SetProcedureState(false);
            if (args.Error != null)
            {
                // GetBaseException unwraps nested exceptions so the innermost message is shown.
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            MessageBox.Show("导出完成");
        }

        /// <summary>
        /// 开线程:格式转png
        /// </summary>
        private void ToPngClicked(object sender, RoutedEventArgs e)
        {
            inPath = textBox1.Text;
            outPath = textBox2.Text;
            SetProcedureState(true);
            // The maximum counts all files in all subfolders, matching the one report per file in
            // ToPngWorkerHandler.
            progressBar.Maximum = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Count();
            toPngWorker = new BackgroundWorker();
            toPngWorker.WorkerReportsProgress = true;
            toPngWorker.WorkerSupportsCancellation = true;
            toPngWorker.DoWork += ToPngWorkerHandler;
            toPngWorker.RunWorkerCompleted += ToPngWorkerCompleted;
            toPngWorker.ProgressChanged += this.ProgressChanged_Handler;
            if (!toPngWorker.IsBusy)
                this.toPngWorker.RunWorkerAsync();

        }


       

        /// <summary>
        /// 执行格式转png
        /// </summary>
        private void ToPngWorkerHandler(object sender, DoWorkEventArgs args)
        {

            string outPutPath = Path.Combine(outPath, Path.GetFileName(inPath));
            Util.CreateDir(outPutPath);
            var dirs = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories);
            int count = 0;
            foreach (var data in dirs)
            {
                var newFileName = data.Replace(inPath, outPutPath);
                // This local exType hides the field of the same name and does not change the
                // scaling mode.
                var exType = Path.GetExtension(data);
                var ex = exType ?? "";
                var extFlag = ex.ToLower();
                if (extFlag == ".bmp" || extFlag == ".jpg" || extFlag == ".jpeg" || extFlag == ".png")
                {
                    try
                    {
                        Util.CheckDir(Path.GetDirectoryName(newFileName));

                        // Any image GDI+ can decode is saved again as PNG, PNG files included;
                        // using releases the source file afterwards.
                        using (Bitmap sourceImg = new Bitmap(data, false))
                        {
                            var png_path = newFileName.Replace(ex, ".png");
                            sourceImg.Save(png_path, ImageFormat.Png);
                        }
                    }
                    catch (Exception)
                    {

                        // A file that cannot be decoded or saved is copied unchanged under its
                        // original extension.
                        Util.CheckDir(Path.GetDirectoryName(newFileName));
                        System.IO.File.Copy(data, newFileName, true);
                    }

                }
                else
                {
                    // Files that are not images are copied so the output tree stays complete.
                    Util.CheckDir(Path.GetDirectoryName(newFileName));
                    System.IO.File.Copy(data, newFileName, true);
                }
                count++;
                toPngWorker.ReportProgress(count);
            }
        }



        private void ToPngWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {

            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            MessageBox.Show("导出完成");
        }





        /// <summary>
        /// 开线程:加纯黑底
        /// </summary>
        private void AddBlackClicked(object sender, RoutedEventArgs e)
        {

            inPath = textBox1.Text;
            outPath = textBox2.Text;
            SetProcedureState(true);
            // Only top-level PNGs are counted, the same set AddBlackWorkerHandler processes.
            progressBar.Maximum = Directory.GetFiles(inPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png")).Count();
            // A local worker: it is not stored in a field, and it is reached later only through
            // the sender of its own events.
            var bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(AddBlackWorkerHandler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AddBlackWorkerCompleted);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged_Handler);
            if (!bgWorker.IsBusy)
                bgWorker.RunWorkerAsync();

        }


        /// <summary>
        /// 线程执行加黑底
        /// </summary>
        private void AddBlackWorkerHandler(object sender, DoWorkEventArgs args)
        {
            // The sender is the worker that raised DoWork, used here for cancellation checks and
            // progress reports.
            var worker = sender as BackgroundWorker;
            var cts = new CancellationTokenSource();
            var token = cts.Token;
            var file_num = 0;
            var allfile = Directory.GetFiles(inPath, "*.*", SearchOption.TopDirectoryOnly).
                Where(s => s.ToLower().EndsWith(".png"));

            // Results go flat into outPath\<input folder name> under the same file names;
            // subfolders are not processed.
            string relOutPath = Path.Combine(outPath, Path.GetFileName(inPath));
            Util.CheckDir(relOutPath);
            // Up to 10 PNGs are processed at once.
            ParallelOptions option = new ParallelOptions() { MaxDegreeOfParallelism = 10, CancellationToken = token };
            Parallel.ForEach<string>(allfile, option, (file, state) =>
            {
                // Checked before each file; setting Cancel and calling Stop keeps new iterations
                // from starting, while iterations already running finish.
                if (worker.CancellationPending == true)
                {
                    args.Cancel = true;
                    state.Stop();
                    return;
                }

                // WipeBlackImageBlack reads the source PNG and writes its result under the same
                // name in the output folder.
                ImageLibraries.WipeBlackImageBlack(file, Path.Combine(relOutPath, Path.GetFileName(file)));

                // Interlocked keeps the count correct across parallel iterations.
                worker.ReportProgress(Interlocked.Increment(ref file_num));
            });


        }

        private void AddBlackWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {

            // Hides the progress grid first, so it goes away whether the run failed or succeeded.
            SetProcedureState(false);
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.GetBaseException().Message, "错误");
                return;
            }
            MessageBox.Show("导出完成");
        }




    }
}
