/*
 * Rewrites a .map file in place. The window lets the user pick the file, then reads the header and
 * every cell record into per-layer dictionaries keyed by "i,j". It then writes the same header and
 * one record of the same size per cell back over the file. The first byte of the 24-byte header
 * block chooses the record layout. During the rewrite the first ushort of each record is kept only
 * where both coordinates are even, empty even cells get frame 1950, and byte 2 of each record is
 * replaced by an animation frame. Closing the window opens a new MainWindow centered over it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WpfApp1
{
    /// <summary>
    /// AddMapBlack.xaml 的交互逻辑
    /// </summary>
    public partial class AddMapBlack : Window
    {
        private const string FolderName = "AddMapBlack";

        public AddMapBlack()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills textBox1 with a .map path picked in a Windows Forms dialog. The dialog starts in
        /// the folder of the path already typed, if that file exists; cancelling or an empty choice
        /// leaves the text unchanged.
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            string initialDirectory = "";
            string filePath = textBox1.Text;
            if (System.IO.File.Exists(filePath))
            {
                initialDirectory = System.IO.Path.GetDirectoryName(filePath);
            }
            // This is the System.Windows.Forms dialog, so ShowDialog returns a DialogResult and is
            // compared with DialogResult.Cancel.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = initialDirectory;
            openFileDialog.Title = "选择文件";
            openFileDialog.Filter = "地图|*.map";
            openFileDialog.FileName = ""; //不显示要打开的文件名
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.DefaultExt = "map"; //如果没有后缀名，则补充的后缀名
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            string file = openFileDialog.FileName;
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            this.textBox1.Text = file;
        }

        /// <summary>
        /// Takes a CancelEventArgs, which fits the Closing event, and never cancels; the new
        /// MainWindow is centered over this one using both windows' Width and Height.
        /// </summary>
        private void Windows_close(object sender, CancelEventArgs e)
        {
            Window win = new MainWindow();
            win.Left = this.Left + (this.Width - win.Width) / 2;
            win.Top = this.Top + (this.Height - win.Height) / 2;
            win.Show();
        }

        /// <summary>
        /// IOException, which includes EndOfStreamException from a truncated file, and
        /// IndexOutOfRangeException from short reads are shown as messages. Any other exception
        /// propagates.
        /// </summary>
        private void BtnCommandClicked(object sender, RoutedEventArgs e)
        {
            if (!System.IO.File.Exists(this.textBox1.Text))
            {
                System.Windows.MessageBox.Show("没有地图文件！");
                return;
            }
            try
            {
                ChangeMapHead();
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.IndexOutOfRangeException)
            {
                System.Windows.MessageBox.Show(ex.Message, "提示");
                return;
            }
            System.Windows.MessageBox.Show("修改完成", "提示");
        }

        /// <summary>
        /// Reads the whole map into memory and closes the reader before reopening the same path
        /// with FileMode.Create, which truncates it. The two passes must not overlap because both
        /// open the same file.
        /// </summary>
        private void ChangeMapHead()
        {
            //读取Map头
            BinaryReader brMapInfo = new BinaryReader(new FileStream(textBox1.Text, FileMode.Open));
            // The header is 52 bytes: width, height, then blocks of 16, 8 and 24 bytes that are
            // written back unchanged.
            ushort Width = (ushort)brMapInfo.ReadUInt16();
            ushort Height = (ushort)brMapInfo.ReadUInt16();
            byte[] bMapTitle = brMapInfo.ReadBytes(16);
            byte[] bMapResManager = brMapInfo.ReadBytes(8);
            byte[] bMapAuthor = brMapInfo.ReadBytes(24);
            // ASCII decoding gives one char per byte, with bytes above 127 becoming '?', so this
            // is the first byte of the 24-byte block. An empty read throws
            // IndexOutOfRangeException.
            int headChar = Encoding.ASCII.GetChars(bMapAuthor)[0];
            byte mapType = (byte)headChar;
            Dictionary<string, MapTileInfo> storeForeData = new Dictionary<string, MapTileInfo>();
            Dictionary<string, MapTileInfo> storeBackData = new Dictionary<string, MapTileInfo>();
            Dictionary<string, MapTileInfo> storeAniData = new Dictionary<string, MapTileInfo>();
            Dictionary<string, int> storeAlphaData = new Dictionary<string, int>();
            Dictionary<string, byte> storeMusicData = new Dictionary<string, byte>();
            Dictionary<string, byte> storeLightData = new Dictionary<string, byte>();
            Dictionary<string, byte> storeTypeData = new Dictionary<string, byte>();
            Dictionary<string, byte> storeWaterData = new Dictionary<string, byte>();
            // Records run column by column, with i over width outside and j over height inside.
            // The write loop must use the same order.
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    //读取mapinfo
                    ushort foreGround = brMapInfo.ReadUInt16(); //前景地图编号
                    ushort backGround = brMapInfo.ReadUInt16(); //背景地图编号
                    ushort aniGround = brMapInfo.ReadUInt16(); //动画地图编号
                    // ReadBytes returns fewer bytes at end of stream, so MapInfo[5] on a truncated
                    // file throws IndexOutOfRangeException.
                    byte[] MapInfo = brMapInfo.ReadBytes(6);
                    byte MusicID = MapInfo[0];
                    byte Light = MapInfo[1];
                    char Count = (char)MapInfo[2];
                    byte MapFlags_Safe = MapInfo[3];
                    byte Water = MapInfo[5];
                    char ForeGroundArea = (char)0;
                    char BackGroundArea = (char)0;
                    char AniGroundArea = (char)0;
                    // Record size depends on headChar: 12 bytes, 14 when it is 2, and 36 when it
                    // is 6, where the last 22 bytes are skipped. Only types 2 and 6 carry the two
                    // extra area bytes; otherwise BackGroundArea and AniGroundArea stay 0.
                    if (headChar == 2)
                    {
                        byte[] MapInfo2 = brMapInfo.ReadBytes(2);
                        ForeGroundArea = (char)MapInfo[4]; //前景地图分块编号
                        BackGroundArea = (char)MapInfo2[0]; //背景地图分块编号
                        AniGroundArea = (char)MapInfo2[1]; //动画地图分块编号
                    }
                    else if (headChar == 6)
                    {
                        byte[] MapInfo2 = brMapInfo.ReadBytes(2);
                        ForeGroundArea = (char)MapInfo[4]; //前景地图分块编号
                        BackGroundArea = (char)MapInfo2[0]; //背景地图分块编号
                        AniGroundArea = (char)MapInfo2[1]; //动画地图分块编号
                        brMapInfo.ReadBytes(22);
                    }
                    else
                    {
                        ForeGroundArea = (char)MapInfo[4];
                    }
                    string useKey = $"{i},{j}";
                    int foreFrame = -1;
                    int foreTileId = 0;
                    // The low 15 bits are the index and the top bit is a flag handled below. For
                    // example, aniGround 0x8005 gives newAniGround 5 and foreFrame 4.
                    int newAniGround = aniGround & 0x7fff;
                    if (newAniGround > 0)
                    {
                        foreFrame = newAniGround - 1;
                        foreTileId = ForeGroundArea;
                        MapTileInfo mapInfo4 = new MapTileInfo(i, j, 1, 3, foreTileId + 1, foreFrame, Count);
                        storeAniData.Add(useKey, mapInfo4);
                    }
                    int backTileId = 0;
                    int backFrame = 0;
                    int newForeGround = foreGround & 0x7fff;
                    // The first ushort is kept only where i and j are both even and is dropped
                    // elsewhere. An even cell without one gets frame 1950 with area 0, so every
                    // even cell gets an entry.
                    if ((j % 2 == 0) && (i % 2 == 0))
                    {
                        if (newForeGround > 0)
                        {
                            backFrame = newForeGround - 1;
                            backTileId = BackGroundArea;
                        }
                        else
                        {
                            backFrame = 1950;
                            backTileId = 0;
                        }
                        MapTileInfo mapInfo3 = new MapTileInfo(i, j, 1, 2, backTileId + 1, backFrame, 0);
                        storeBackData.Add(useKey, mapInfo3);
                    }
                    int frontAreaId = 0; //分块地图编号
                    int frontTileId = 0;
                    // Unlike the other two ushorts, this one is not masked, so a set top bit alone
                    // still counts as nonzero.
                    ushort newBackGround = backGround;
                    if (newBackGround > 0)
                    {
                        frontAreaId = newBackGround - 1;
                        frontTileId = AniGroundArea;
                    }
                    if (newBackGround > 0)
                    {
                        MapTileInfo mapInfoTest = new MapTileInfo(i, j, 1, 1, frontTileId + 1, frontAreaId, 0);
                        storeForeData.Add(useKey, mapInfoTest);
                    }
                    // Top bits of the first and third ushorts combine into 1, 2 or 3. For example,
                    // 0x8003 and 0x8001 give 1 + 2 = 3. Only nonzero results are stored.
                    if (foreGround > 0 || aniGround > 0)
                    {
                        int setAlpha = 0; //0 不透明 1、2 半透明
                        int useForeGround = foreGround & 0x8000;
                        int useAniGround = aniGround & 0x8000;
                        if (useForeGround != 0)
                        {
                            setAlpha = setAlpha + 1;
                        }
                        if (useAniGround != 0)
                        {
                            setAlpha = setAlpha + 2;
                        }
                        if (setAlpha != 0)
                        {
                            storeAlphaData.Add(useKey, setAlpha);
                        }
                    }
                    // Zero values are not stored. On write, TryGetValue yields 0 for an absent
                    // key, so the byte written is the same either way.
                    if (MusicID > 0 && (!storeMusicData.TryGetValue(useKey, out byte MapMusicID)))
                    {
                        storeMusicData.Add(useKey, MusicID);
                    }
                    if (Light > 0 && (!storeLightData.TryGetValue(useKey, out byte MapLight)))
                    {
                        storeLightData.Add(useKey, Light);
                    }
                    // Water and the flags byte at offset 3 go back to their own positions on
                    // write.
                    if (Water > 0)
                    {
                        storeWaterData[useKey] = Water;
                    }
                    if (MapFlags_Safe > 0)
                    {
                        storeTypeData[useKey] = MapFlags_Safe;
                    }
                }
            }
            brMapInfo.Close();
            using (BinaryWriter sw = new BinaryWriter(File.Open(textBox1.Text, FileMode.Create)))
            {
                //写Map头
                sw.Write(Width);
                sw.Write(Height);
                sw.Write(bMapTitle);
                sw.Write(bMapResManager);
                sw.Write(bMapAuthor);
                // Each record is written at the size it was read with, so for Width 10, Height 8
                // and type 2 the file is 52 + 80 × 14 bytes both before and after.
                for (int i = 0; i < Width; i++)
                {
                    for (int j = 0; j < Height; j++)
                    {
                        //写mapinfo
                        ushort foreGround = (ushort)0; //前景地图编号
                        ushort backGround = (ushort)0; //背景地图编号
                        ushort aniGround = (ushort)0; //动画地图编号
                        byte Light = (byte)0;
                        byte ForeGroundArea = (byte)0;
                        byte BackGroundArea = (byte)0;
                        byte AniGroundArea = (byte)0;
                        string useKey = $"{i},{j}";
                        // The top-bit flags are laid down first and the indexes are added on top
                        // with +=. For example, alpha 2 and tileID 4 give aniGround 0x8000 + 5.
                        if (storeAlphaData.TryGetValue(useKey, out int useAlpha))
                        {
                            if (useAlpha == 1) //前景
                            {
                                foreGround = 0x8000;
                            }
                            else if (useAlpha == 2) //动画
                            {
                                aniGround = 0x8000;
                            }
                            else if (useAlpha == 3) //全部
                            {
                                foreGround = 0x8000;
                                aniGround = 0x8000;
                            }
                        }
                        // storeBackData was filled from the first ushort and is written back into
                        // it. Its area goes into ForeGroundArea, which lands where the read took
                        // BackGroundArea from.
                        MapTileInfo mapInfoBack = GetMapInfo(storeBackData, i, j);
                        if (mapInfoBack != null)
                        {
                            foreGround += (ushort)(mapInfoBack.tileID + 1);
                            ForeGroundArea = (byte)(mapInfoBack.tileArea - 1); //保存时还原
                        }
                        // storeForeData came from the second ushort. Its area is written as
                        // BackGroundArea, at the position the read took AniGroundArea from.
                        MapTileInfo mapInfoFore = GetMapInfo(storeForeData, i, j);
                        if (mapInfoFore != null)
                        {
                            backGround = (ushort)(mapInfoFore.tileID + 1);
                            BackGroundArea = (byte)(mapInfoFore.tileArea - 1);
                        }
                        MapTileInfo mapInfoAni = GetMapInfo(storeAniData, i, j);
                        if (mapInfoAni != null) //设成-1表示不存在动画
                        {
                            // Byte 2, which held Count on read, receives the animation entry's
                            // aniFrame, or 0 when the cell has no animation.
                            Light = (byte)mapInfoAni.aniFrame; //借用亮度保存动画帧数
                            aniGround += (ushort)(mapInfoAni.tileID + 1);
                            AniGroundArea = (byte)(mapInfoAni.tileArea - 1);
                        }
                        storeMusicData.TryGetValue(useKey, out byte UseMapMusicID);
                        storeLightData.TryGetValue(useKey, out byte UseMapLight);
                        storeWaterData.TryGetValue(useKey, out byte UseWater);
                        storeTypeData.TryGetValue(useKey, out byte UseType);
                        //写入mapinfo
                        sw.Write(foreGround); //前景地图编号
                        sw.Write(backGround); //背景地图编号
                        sw.Write(aniGround); //动画地图编号
                        // The six bytes go in the order music, light, frame, flags, AniGroundArea,
                        // water. AniGroundArea sits where the read took ForeGroundArea from.
                        sw.Write(UseMapMusicID); //声音
                        sw.Write(UseMapLight); //光亮
                        sw.Write(Light); //帧数
                        sw.Write(UseType);
                        sw.Write(AniGroundArea); //动画地图分块编号
                        sw.Write(UseWater); //水流
                        // mapType is the header byte read earlier, so the extra bytes match the
                        // layout the read assumed. Type 6 gets 22 zero bytes in place of the ones
                        // skipped.
                        if (mapType == 2 || mapType == 6)
                        {
                            sw.Write(ForeGroundArea); //前景地图分块编号
                            sw.Write(BackGroundArea); //背景地图分块编号
                        }
                        if (mapType == 6)
                        {
                            sw.Write(new byte[22]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the entry stored under "x,y", or null when the cell has none. The write loop
        /// then leaves that layer's fields at 0, or at just the flag bit.
        /// </summary>
        private MapTileInfo GetMapInfo(Dictionary<string, MapTileInfo> useDic, int x, int y)
        {
            string useKey = $"{x},{y}";
            if (useDic.TryGetValue(useKey, out MapTileInfo mapInfo))
            {
                return mapInfo;
            }
            return null;
        }
    }
}
