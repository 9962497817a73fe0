/*
 * Scans every .map file under the chosen folder's "map" directory and reads each tile's background
 * and foreground object references. It looks up each object's sprite frame in plist atlases and
 * writes, for each map, the largest oversized object to 地图挂件大小.json. LoadMap parses the binary
 * grid and passes object references to SaveTooBigPngMes, which uses atlasDic and spliteMapDic to
 * choose a plist file and a sprite key. ReadPlistFile loads and caches plist entries in enumerDic,
 * and SavePngWidth computes a size and updates tooBigDic. btnCommandClicked sets inPath and
 * tooBigDic before the scan, and the helpers depend on that order.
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
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using static WpfApp1.Util;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Data.OleDb;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;

namespace WpfApp1
{
    /// <summary>
    /// GetObjLength.xaml 的交互逻辑
    /// </summary>
    public partial class GetObjLength : Window
    {
        static readonly CancellationTokenSource cts = new CancellationTokenSource();
        CancellationToken token = cts.Token;

        private BackgroundWorker bgWorker = new BackgroundWorker();
        private BackgroundWorker tjWorker = new BackgroundWorker();

        private const string FolderName = "GetObjLength";

        private System.Windows.Forms.Timer _timerGetTime2;

        /// <summary>
        /// Maps a map file name to the largest sprite found on that map whose derived size is above
        /// 15. It is rebuilt on each export and serialized as the result.
        /// </summary>
        private Dictionary<string, ObjJsonData> tooBigDic;
        /// <summary>
        /// Maps an atlas index read from map cells to a folder path relative to inPath. Indices 0
        /// to 74 come in five groups of fifteen, and each path begins with a backslash.
        /// </summary>
        private Dictionary<int, string> atlasDic;
        /// <summary>
        /// Maps an atlas index to how many objects each numbered plist in that folder holds.
        /// Indices missing here, such as 14 or 16, make SaveTooBigPngMes skip their objects.
        /// </summary>
        private Dictionary<int, int> spliteMapDic;
        /// <summary>
        /// Caches parsed plist entry lists by file path, so each plist is loaded at most once per
        /// map while that map is scanned.
        /// </summary>
        private Dictionary<string, IEnumerable<XElement>> enumerDic;

        public GetObjLength()
        {
            this.InitializeComponent();

            this.Title += Util.GetWebsiteStr(); ;

            this.textBox1.Text = Util.GetFolderPath(FolderName, "input");

            // The lookup tables must be filled before any export, because SaveTooBigPngMes reads
            // both of them.
            InitAtlasDic();

            // After an export, the status message fades in and this timer fades it out after 2000
            // ms.
            this._timerGetTime2 = new System.Windows.Forms.Timer();
            this._timerGetTime2.Tick += new EventHandler(this.HandleTime2);
            this._timerGetTime2.Interval = 2000;
        }

        /// <summary>
        /// On closing, cancels tjWorker if it is busy and shows Util.mainScene again when it is
        /// set.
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
        /// Returns the folder picked in the dialog, or input_dir unchanged if the dialog is
        /// cancelled.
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
            _timerGetTime2.Stop();

        DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            da.Completed += new EventHandler(AnimationHeightCompleted);
            mesShow.BeginAnimation(Grid.OpacityProperty, da);
        }

        /// <summary>
        /// Sets the message text, fades the panel in over 0.3 s and restarts the two-second timer,
        /// so the panel stays up for two seconds after the latest message.
        /// </summary>
        private void ShowMessageLable(string str)
        {
            MessageLable.Content = str;

            mesShow.Opacity = 0;
            mesShow.Visibility = Visibility.Visible;
            var da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            mesShow.BeginAnimation(Grid.OpacityProperty, da);

            _timerGetTime2.Stop();
            _timerGetTime2.Start();
        }



        private void InitAtlasDic()
        {
            atlasDic = new Dictionary<int, string>();
            atlasDic.Add(0, "\\Tilesc");
            atlasDic.Add(1, "\\Tiles30c");
            atlasDic.Add(2, "\\Tiles5c");
            atlasDic.Add(3, "\\SmTilesc");
            atlasDic.Add(4, "\\Housesc");
            atlasDic.Add(5, "\\Cliffsc");
            atlasDic.Add(6, "\\Dungeonsc");
            atlasDic.Add(7, "\\Innersc");
            atlasDic.Add(8, "\\Furnituresc");
            atlasDic.Add(9, "\\Wallsc");
            atlasDic.Add(10, "\\SmObjectsc");
            atlasDic.Add(11, "\\Animationsc");
            atlasDic.Add(12, "\\Object1c");
            atlasDic.Add(13, "\\Object2c");
            atlasDic.Add(14, "\\Custom");

            atlasDic.Add(15, "\\Wood\\Tilesc");
            atlasDic.Add(16, "\\Wood\\Tiles30c");
            atlasDic.Add(17, "\\Wood\\Tiles5c");
            atlasDic.Add(18, "\\Wood\\SmTilesc");
            atlasDic.Add(19, "\\Wood\\Housesc");
            atlasDic.Add(20, "\\Wood\\Cliffsc");
            atlasDic.Add(21, "\\Wood\\Dungeonsc");
            atlasDic.Add(22, "\\Wood\\Innersc");
            atlasDic.Add(23, "\\Wood\\Furnituresc");
            atlasDic.Add(24, "\\Wood\\Wallsc");
            atlasDic.Add(25, "\\Wood\\SmObjectsc");
            atlasDic.Add(26, "\\Wood\\Animationsc");
            atlasDic.Add(27, "\\Wood\\Object1c");
            atlasDic.Add(28, "\\Wood\\Object2c");
            atlasDic.Add(29, "\\Wood\\Custom");

            atlasDic.Add(30, "\\Sand\\Tilesc");
            atlasDic.Add(31, "\\Sand\\Tiles30c");
            atlasDic.Add(32, "\\Sand\\Tiles5c");
            atlasDic.Add(33, "\\Sand\\SmTilesc");
            atlasDic.Add(34, "\\Sand\\Housesc");
            atlasDic.Add(35, "\\Sand\\Cliffsc");
            atlasDic.Add(36, "\\Sand\\Dungeonsc");
            atlasDic.Add(37, "\\Sand\\Innersc");
            atlasDic.Add(38, "\\Sand\\Furnituresc");
            atlasDic.Add(39, "\\Sand\\Wallsc");
            atlasDic.Add(40, "\\Sand\\SmObjectsc");
            atlasDic.Add(41, "\\Sand\\Animationsc");
            atlasDic.Add(42, "\\Sand\\Object1c");
            atlasDic.Add(43, "\\Sand\\Object2c");
            atlasDic.Add(44, "\\Sand\\Custom");

            atlasDic.Add(45, "\\Snow\\Tilesc");
            atlasDic.Add(46, "\\Snow\\Tiles30c");
            atlasDic.Add(47, "\\Snow\\Tiles5c");
            atlasDic.Add(48, "\\Snow\\SmTilesc");
            atlasDic.Add(49, "\\Snow\\Housesc");
            atlasDic.Add(50, "\\Snow\\Cliffsc");
            atlasDic.Add(51, "\\Snow\\Dungeonsc");
            atlasDic.Add(52, "\\Snow\\Innersc");
            atlasDic.Add(53, "\\Snow\\Furnituresc");
            atlasDic.Add(54, "\\Snow\\Wallsc");
            atlasDic.Add(55, "\\Snow\\SmObjectsc");
            atlasDic.Add(56, "\\Snow\\Animationsc");
            atlasDic.Add(57, "\\Snow\\Object1c");
            atlasDic.Add(58, "\\Snow\\Object2c");
            atlasDic.Add(59, "\\Snow\\Custom");

            atlasDic.Add(60, "\\Forest\\Tilesc");
            atlasDic.Add(61, "\\Forest\\Tiles30c");
            atlasDic.Add(62, "\\Forest\\Tiles5c");
            atlasDic.Add(63, "\\Forest\\SmTilesc");
            atlasDic.Add(64, "\\Forest\\Housesc");
            atlasDic.Add(65, "\\Forest\\Cliffsc");
            atlasDic.Add(66, "\\Forest\\Dungeonsc");
            atlasDic.Add(67, "\\Forest\\Innersc");
            atlasDic.Add(68, "\\Forest\\Furnituresc");
            atlasDic.Add(69, "\\Forest\\Wallsc");
            atlasDic.Add(70, "\\Forest\\SmObjectsc");
            atlasDic.Add(71, "\\Forest\\Animationsc");
            atlasDic.Add(72, "\\Forest\\Object1c");
            atlasDic.Add(73, "\\Forest\\Object2c");
            atlasDic.Add(74, "\\Forest\\Custom");

            spliteMapDic = new Dictionary<int, int>();
            spliteMapDic.Add(0, 500);
            spliteMapDic.Add(1, 500);
            spliteMapDic.Add(2, 500);
            spliteMapDic.Add(3, 500);
            spliteMapDic.Add(4, 70);
            spliteMapDic.Add(5, 70);
            spliteMapDic.Add(6, 70);
            spliteMapDic.Add(7, 67);

            spliteMapDic.Add(8, 72);
            spliteMapDic.Add(9, 70);
            spliteMapDic.Add(10, 70);
            spliteMapDic.Add(11, 105);
            spliteMapDic.Add(12, 35);
            spliteMapDic.Add(13, 35);

            spliteMapDic.Add(15, 500);
            spliteMapDic.Add(17, 10);

            spliteMapDic.Add(19, 70);
            spliteMapDic.Add(20, 105);
            spliteMapDic.Add(21, 35);

            spliteMapDic.Add(23, 70);
            spliteMapDic.Add(24, 70);
            spliteMapDic.Add(25, 70);
            spliteMapDic.Add(26, 70);

            spliteMapDic.Add(30, 500);
            spliteMapDic.Add(32, 15);

            spliteMapDic.Add(34, 70);
            spliteMapDic.Add(35, 140);
            spliteMapDic.Add(36, 70);

            spliteMapDic.Add(39, 35);
            spliteMapDic.Add(40, 70);
            spliteMapDic.Add(41, 30);

            spliteMapDic.Add(45, 500);
            spliteMapDic.Add(46, 239);
            spliteMapDic.Add(47, 30);

            spliteMapDic.Add(49, 70);
            spliteMapDic.Add(50, 70);
            spliteMapDic.Add(51, 70);

            spliteMapDic.Add(54, 35);
            spliteMapDic.Add(55, 105);
            spliteMapDic.Add(56, 496);

            spliteMapDic.Add(60, 500);
            spliteMapDic.Add(61, 179);
            spliteMapDic.Add(62, 30);

            spliteMapDic.Add(64, 35);

            spliteMapDic.Add(66, 70);

            spliteMapDic.Add(70, 35);
            spliteMapDic.Add(71, 115);
        }

        /// <summary>
        /// Root folder of the current export. btnCommandClicked sets it, and SaveTooBigPngMes
        /// prefixes it to atlasDic paths.
        /// </summary>
        string inPath;

        private void btnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (this.textBox1.Text.Length == 0)
            {
                MessageBox.Show("请选择文件夹！", "提示");
                return;
            }

            inPath = this.textBox1.Text;

            // A fresh dictionary for each export keeps results from an earlier run out of the new
            // file.
            tooBigDic = new Dictionary<string, ObjJsonData>();

            if (!Directory.Exists(Path.Combine(inPath, "map")))
            {
                MessageBox.Show("找不到map文件夹！", "提示");
                return;
            }

            // Searches all subdirectories of map, and only reads files whose names end in .map,
            // ignoring case.
            FileInfo[] dirInfo = new DirectoryInfo(Path.Combine(inPath, "map")).GetFiles("*.*", SearchOption.AllDirectories);
            foreach (FileInfo mapInfo in dirInfo.Where(s => s.FullName.ToLower().EndsWith(".map")))
            {
                //刷新字典，之前读的文件内容不释放内存一直累计，太久会爆的
                enumerDic = new Dictionary<string, IEnumerable<XElement>>();

                LoadMap(mapInfo.FullName);
            }


            string data = JsonConvert.SerializeObject(tooBigDic, Formatting.Indented);
            var fileJson = Path.Combine(inPath, "地图挂件大小.json");
            // Deleting first matters because OpenOrCreate does not truncate an existing file.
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

        /// <summary>
        /// Reads one map file as little-endian binary: 20 skipped bytes, then three UInt16 values
        /// (mapLabelCount, w, h) and 2 more skipped bytes. A coarse grid follows, then w × h cells
        /// of 14 bytes each. The byte order of reads must match this layout exactly, or every later
        /// cell is misread.
        /// </summary>
        private void LoadMap(string mapPath)
        {
            BinaryReader reader = new BinaryReader(new System.IO.FileStream(mapPath, FileMode.Open));
            try
            {
                reader.ReadBytes(20);
                ushort mapLabelCount = reader.ReadUInt16();
                ushort w = reader.ReadUInt16();
                ushort h = reader.ReadUInt16();
                reader.ReadBytes(2);
                // The coarse grid holds one 3-byte entry (a byte and a UInt16) for every second
                // position in each direction, and is read only to move past it. With w = 4 and h =
                // 6 that is 2 × 3 = 6 entries, or 18 bytes.
                for (int y = 0; y < w; y += 2)
                {
                    for (int x = 0; x < h; x += 2)
                    {
                        reader.ReadBytes(1);
                        var labelId = reader.ReadUInt16();
                    }
                }

                // Each cell has five single bytes, three UInt16 values, one byte and one more
                // UInt16, which is 14 bytes in all.
                for (int y = 0; y < w; y++)
                {
                    for (int x = 0; x < h; x++)
                    {
                        //读取地图资源，查看地图挂件大？	
                        var tileImgIdx = reader.ReadByte();
                        var groundType = reader.ReadByte();
                        var flag = reader.ReadByte();

                        var afFileIdx = reader.ReadByte();
                        var bgFileIdx = reader.ReadByte();
                        UInt16 bgObjIdx = reader.ReadUInt16();
                        UInt16 afObjIdx = reader.ReadUInt16();
                        var anionStepOffset = reader.ReadUInt16();

                        var blockData = reader.ReadByte();
                        var lightData = reader.ReadUInt16();


                        // A background object counts only when its file index is neither 0 nor 255
                        // and its object index is neither 0 nor 65535.
                        switch (bgFileIdx)
                        {
                            case 0:
                                break;
                            case 255:
                                break;
                            default:

                                switch (bgObjIdx)
                                {
                                    case 0:
                                        break;
                                    case 65535:
                                        break;
                                    default:
                                        // The outer loop index y is passed as mx and x as my, and
                                        // these are the values stored with a result.
                                        SaveTooBigPngMes(bgFileIdx, bgObjIdx, Path.GetFileNameWithoutExtension(mapPath), y, x);
                                        break;
                                }

                                break;
                        }

                        // The same filters apply to the foreground object. Here continue moves on
                        // to the next cell, which is safe because the background was already
                        // handled above.
                        switch (afFileIdx)
                        {
                            case 0:
                                continue;
                            case 255:
                                continue;
                        }

                        switch (afObjIdx)
                        {
                            case 0:
                                continue;
                            case 65535:
                                continue;
                        }

                        SaveTooBigPngMes(afFileIdx, afObjIdx, Path.GetFileNameWithoutExtension(mapPath), y, x);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any read error, such as the stream ending before the loops finish, is only
                // logged. Results recorded before the error stay in tooBigDic.
                Console.WriteLine("READ ERROR");
            }
            // The reader is closed after the try/catch, so the file is released both after a
            // normal read and after a caught error.
            reader.Close();

        }


        /// <summary>
        /// Turns an atlas index and object id into a plist path and sprite key, takes the plist
        /// entries from the cache or loads them, and hands them to SavePngWidth. Nothing happens
        /// when either atlasDic or spliteMapDic lacks fileIndex.
        /// </summary>
        private void SaveTooBigPngMes(byte fileIndex, UInt16 objId, string mapName, int mx, int my)
        {
            string dir = string.Empty;
            if (atlasDic.TryGetValue(fileIndex, out dir))
            {
                int tryNum = 0;
                var splitNum = spliteMapDic.TryGetValue(fileIndex, out tryNum);
                if (splitNum)
                {

                    // Example: fileIndex 4 ("\\Housesc", 70 per plist) with objId 150 gives
                    // tryIndex 150 / 70 = 2, so the path is inPath + "\\Housesc\\2.plist".
                    var tryIndex = objId / tryNum;
                    // dir starts with a backslash, so it is joined to inPath by concatenation. As
                    // a separate Path.Combine argument it would count as rooted and inPath would
                    // be dropped.
                    string plistPath = Path.Combine(inPath + dir, tryIndex.ToString() + ".plist");
                    // The key joins the folder parts with underscores and adds a six-digit object
                    // id: "\\Wood\\Tilesc" with objId 150 gives "Wood_Tilesc_000150.png".
                    var dirSplit = dir.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                    string key = string.Empty;
                    foreach (string s in dirSplit)
                    {
                        key += s + "_";
                    }
                    key = string.Format("{0}{1:D6}.png", key, objId);
                    IEnumerable<XElement> enu = null;
                    // ReadPlistFile caches only successful loads. A missing or broken plist is
                    // therefore tried again for every later object that maps to it.
                    if (!enumerDic.TryGetValue(plistPath, out enu))
                    {
                        enu = ReadPlistFile(plistPath);
                    }
                    SavePngWidth(key, mapName, enu, mx, my);
                }
            }
        }


        /// <summary>
        /// Loads a plist XML file, takes the root dict's first nested dict and returns that dict's
        /// child elements, which alternate between key and value. Returns null when the file is
        /// missing. Returns null after showing a message box when the file cannot be parsed.
        /// </summary>
        private IEnumerable<XElement> ReadPlistFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var File_Root = XDocument.Load(path).Root;

                var File_Dict = File_Root.Element("dict");
                //第一个key节点
                var key_FileHeader = File_Dict.Element("key");
                //第一个dic节点,需要的在这里
                var dic_Instructions = File_Dict.Element("dict");
                //dic里面所有的子节点
                var instructions = dic_Instructions.Elements();
                // The cache check in SaveTooBigPngMes comes before this call, which keeps Add from
                // meeting a path that is already present.
                enumerDic.Add(path, instructions);

                return instructions;
            }
            catch (Exception ex)
            {
                MessageBox.Show(path + " 文件错误", "错误");
                return null;
            }
        }

        /// <summary>
        /// Walks the alternating key/value children to find framName, reads its frame and rotated
        /// entries, and derives a size from them. It keeps that size in tooBigDic if it is above 15
        /// and not smaller than the size already stored for mapName. Returns at the first matching
        /// key.
        /// </summary>
        private void SavePngWidth(string framName, string mapName, IEnumerable<XElement> enumerable, int mx, int my)
        {
            if (enumerable == null)
            {
                return;
            }
            int i = 0;
            string key = string.Empty;
            foreach (XElement oneElement in enumerable)
            {
                // Even positions are key elements, and each odd position is the value dict that
                // belongs to the key before it.
                if (i % 2 == 0)
                {
                    key = oneElement.Value;
                }
                else
                {
                    var str = string.Empty;
                    var frame = new Rect(0, 0, 0, 0);
                    bool rotated = false;
                    if (key == framName)
                    {
                        // str holds the text of the previous element, so each value is interpreted
                        // according to the key element just before it.
                        foreach (var element in oneElement.Elements())
                        {
                            if (str == "frame")
                            {
                                // A value such as "{{2,4},{64,800}}" becomes "2,4,64,800" once the
                                // braces are removed, which gives x, y, w and h in that order.
                                string[] num = element.Value.Replace("{", "").Replace("}", "").Split(new char[]
                                {
                                        ','
                                });
                                int x;
                                int y;
                                int w;
                                int h;
                                if (int.TryParse(num[0], out x) && int.TryParse(num[1], out y) && int.TryParse(num[2], out w) && int.TryParse(num[3], out h))
                                {
                                    frame = new Rect(x, y, w, h);
                                }
                            }
                            else if (str == "rotated")
                            {
                                // plist booleans are empty elements named true or false, so the
                                // element's name carries the value.
                                rotated = element.Name.LocalName == "true";
                            }
                            str = element.Value;
                        }

                        // Example: an unrotated frame with height 800 gives 800 / 32 = 25, minus 5
                        // = 20, which is recorded. A height of 640 gives 20 - 5 = 15, and that
                        // sprite is dropped.
                        int width = (int)((rotated ? frame.Width : frame.Height) / 32) - 5;
                        if (width <= 15)
                        {
                            //根据目前的大小，只要超过15的，都是太大的挂件，可以敲掉改小，减少玩家内存消耗
                            return;
                        }
                        ObjJsonData oldData;

                        // Only a width at least as large as the stored maxObj replaces the entry,
                        // so on a tie the sprite found later wins.
                        if (tooBigDic.TryGetValue(mapName, out oldData))
                        {
                            if (width < oldData.maxObj)
                            {
                                return;
                            }
                            else
                            {
                                tooBigDic[mapName] = new ObjJsonData(width, framName, mx, my);
                            }
                        }
                        else
                        {
                            tooBigDic.Add(mapName, new ObjJsonData(width, framName, mx, my));
                        }
                        return;
                    }
                }
                // The counter advances for every entry that is not returned on, which keeps keys
                // on even positions and values on odd ones.
                i++;
            }
        }

    }
}
