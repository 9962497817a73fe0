using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WpfApp1.tools;
using Xunit;

namespace WpfApp1.Tests
{
    /// <summary>
    /// Util as the windows call it. The settings store lives in the working directory, so each
    /// test works in its own temp folder made the current directory.
    /// </summary>
    public class UtilTests : IDisposable
    {
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ut" + Guid.NewGuid().ToString("N"))).FullName;
        readonly string oldDir = Environment.CurrentDirectory;

        public UtilTests() { Environment.CurrentDirectory = root; }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        static void Le(BinaryWriter w, params int[] shorts) { foreach (var s in shorts) w.Write((short)s); }

        [Fact]
        public void Settings_RoundTripWithGeneralFallback()
        {
            Assert.Equal("", Util.GetFolderPath("GenZip", "input", "generalDev"));
            Util.SaveFolderPath("SetPath", "generalDev", @"D:\dev 工程");
            Assert.Equal(@"D:\dev 工程\anim", Util.GetFolderPath("GenZip", "input", "generalDev", @"\anim"));
            Assert.Equal("", Util.GetFolderPath("GenZip", "input"));
            // A window saving the general path itself keeps following SetPath.
            Util.SaveFolderPath("GenZip", "input", @"D:\dev 工程", "generalDev");
            Util.SaveFolderPath("SetPath", "generalDev", @"E:\dev");
            Assert.Equal(@"E:\dev", Util.GetFolderPath("GenZip", "input", "generalDev"));
            Util.SaveFolderPath("GenZip", "input", @"F:\own", "generalDev");
            Assert.Equal(@"F:\own", Util.GetFolderPath("GenZip", "input", "generalDev"));

            // Another working directory has its own (empty) store; coming back reads the file.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(root, "other")).FullName;
            Assert.Equal("", Util.GetFolderPath("GenZip", "input"));
            Environment.CurrentDirectory = root;
            Assert.Equal(@"F:\own", Util.GetFolderPath("GenZip", "input"));
            Assert.Equal(@"E:\dev", Util.GetFolderPath("SetPath", "generalDev"));
            Util.SaveFolderPath("SetPath", "newKey", "k 1");
            Assert.Equal("k 1", Util.GoGotKey());
        }

        [Fact]
        public void Settings_SavesFromManyThreads()
        {
            Parallel.For(0, 64, i => { Util.SaveFolderPath("W" + i, "input", "v" + i); Util.GetFolderPath("W0", "input"); });
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(root, "other")).FullName;
            Environment.CurrentDirectory = root;
            Assert.All(Enumerable.Range(0, 64), i => Assert.Equal("v" + i, Util.GetFolderPath("W" + i, "input")));
        }

        [Fact]
        public void CreateDir_LeavesEmptyFolderAndCheckDirKeepsContent()
        {
            string dir = Path.Combine(root, "out");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "x");
            Util.CheckDir(dir);
            Assert.True(File.Exists(Path.Combine(dir, "a.txt")));
            Util.CreateDir(dir);
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Util.CreateDir(Path.Combine(dir, "new"));
            Assert.True(Directory.Exists(Path.Combine(dir, "new")));
        }

        [Theory]
        [InlineData(@"C:\my files\a.png", "\"C:\\my files\\a.png\"")]
        [InlineData(@"C:\files\a.png", @"C:\files\a.png")]
        public void SetBlank_QuotesOnlyPathsWithSpaces(string path, string expected)
        {
            Util.setBlank(ref path);
            Assert.Equal(expected, path);
        }

        [Fact]
        public void SetDirNameBits_SixDigitsLowerCaseWithPlacements()
        {
            Directory.CreateDirectory(Path.Combine(root, "Placements"));
            File.WriteAllText(Path.Combine(root, "12.PNG"), "img");
            File.WriteAllText(Path.Combine(root, "Placements", "12.txt"), "3\r\n4\r\n");
            File.WriteAllText(Path.Combine(root, "name.png"), "other");
            Util.SetDirNameBits(root);
            Assert.Equal("img", File.ReadAllText(Path.Combine(root, "000012.png")));
            Assert.True(File.Exists(Path.Combine(root, "Placements", "000012.txt")));
            Assert.False(File.Exists(Path.Combine(root, "12.PNG")));
            Assert.True(File.Exists(Path.Combine(root, "name.png")));
        }

        [Fact]
        public void FileChecks_GzipEtcAndSign()
        {
            string gz = Path.Combine(root, "a.png"), pkm = Path.Combine(root, "b.png"), png = Path.Combine(root, "c.png");
            using (var fs = File.Create(gz)) using (var z = new GZipStream(fs, CompressionMode.Compress)) z.WriteByte(1);
            File.WriteAllBytes(pkm, Encoding.ASCII.GetBytes("PKM 10.."));
            File.WriteAllBytes(png, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            Assert.True(Util.isGzipped(gz));
            Assert.False(Util.isGzipped(pkm));
            Assert.True(Util.isEtcFile(gz) && Util.isEtcFile(pkm));
            Assert.False(Util.isEtcFile(png));
            // No sign in the settings: nothing counts as encrypted.
            Assert.False(Util.isEncrypt(pkm));
            Util.SaveFolderPath("SetPath", "sign2", "PKM");
            Assert.True(Util.isEncrypt(pkm));
            Assert.False(Util.isEncrypt(png));
        }

        // 8-bit archive with an index: rows are read bottom-up, each after its skipBytes padding
        // (width 3 at 8 bits pads 1 byte to widthBytes 4).
        [Fact]
        public void Wil_ReadsIndexedEightBitImage()
        {
            string wil = Path.Combine(root, "t.wil");
            using (var w = new BinaryWriter(File.Create(wil)))
            {
                w.Write(new byte[44]); w.Write(1); w.Write(256);
                Le(w, 3, 2, -5, 7);
                w.Write(new byte[] { 0, 224, 28, 3, 0, 255, 0, 1 });
            }
            using (var w = new BinaryWriter(File.Create(Path.ChangeExtension(wil, "wix"))))
            {
                w.Write(new byte[44]); w.Write(1); w.Write(52);
            }
            var lib = new Wil(wil);
            var info = lib.getImageInfo(0);
            Assert.Equal(new[] { 3, 2, -5, 7 }, new[] { info.getWidth(), info.getHeight(), info.getOffsetX(), info.getOffsetY() });
            // Texture rows: top first, B,G,R, padded to 12 bytes. Palette 224 red, 28 green,
            // 3 blue, 255 white, 1 dark blue (the 3-3-2 palette).
            Assert.Equal(new byte[] { 255, 255, 255, 0, 0, 0, 85, 0, 0, 0, 0, 0,
                                      0, 0, 255, 0, 255, 0, 255, 0, 0, 0, 0, 0 }, lib.getTex(0).getRGBs());
        }

        // 16-bit archive without an index: the second record is found by walking past the first
        // one's widthBytes(16 * 3) * 1 = 8 data bytes.
        [Fact]
        public void Wil_WalksSixteenBitImagesWithoutIndex()
        {
            string wil = Path.Combine(root, "t.wil");
            using (var w = new BinaryWriter(File.Create(wil)))
            {
                w.Write(new byte[44]); w.Write(2); w.Write(65536); w.Write(new byte[1080 - 52]);
                Le(w, 3, 1, 0, 0, 0, 0xF800, 0x07E0, 0x001F);
                Le(w, 2, 1, 1, 2, unchecked((short)0xFFFF), 0);
            }
            var lib = new Wil(wil);
            Assert.Equal(2, lib.getImageInfo(1).getWidth());
            Assert.Equal(new byte[] { 0, 0, 248, 0, 252, 0, 248, 0, 0, 0, 0, 0 }, lib.getTex(0).getRGBs());
            Assert.Equal(new byte[] { 248, 252, 248, 0, 0, 0, 0, 0 }, lib.getTex(1).getRGBs());
        }

        [Fact]
        public void Wzl_ReadsCompressedEightBitImage()
        {
            string wzl = Path.Combine(root, "t.wzl");
            byte[] data = Ionic.Zlib.ZlibStream.CompressBuffer(new byte[] { 0, 224, 28, 3, 0, 255, 0, 1 });
            using (var w = new BinaryWriter(File.Create(wzl)))
            {
                w.Write(new byte[64]);
                w.Write((byte)3); w.Write((byte)1); Le(w, 0, 3, 2, -5, 7); w.Write(data.Length); w.Write(data);
            }
            using (var w = new BinaryWriter(File.Create(Path.ChangeExtension(wzl, "wzx"))))
            {
                w.Write(new byte[44]); w.Write(1); w.Write(64);
            }
            var lib = new Wzl(wzl);
            Assert.Equal(-5, lib.getImageInfo(0).getOffsetX());
            Assert.Equal(new byte[] { 255, 255, 255, 0, 0, 0, 85, 0, 0, 0, 0, 0,
                                      0, 0, 255, 0, 255, 0, 255, 0, 0, 0, 0, 0 }, lib.getTex(0).getRGBs());
        }

        [Fact]
        public void ColourTable_IdsAndLowerCaseHexBothWays()
        {
            var byId = Util.GetColortType();
            Assert.Equal(256, byId.Count);
            Assert.Equal("#000000", byId[0]);
            Assert.Equal("#ff0000", byId[224]);
            Assert.Equal("#6d91aa", byId[3 * 32 + 4 * 4 + 2]);
            Assert.Equal("#ffffff", byId[255]);
            var toId = Util.GetColortToIdDir();
            for (int i = 0; i < 256; i++) Assert.Equal(i.ToString(), toId[byId[i]]);
        }

        // ShiftText writes its layers as "<text/FCOLOR=c#layer>" fragments, a backslash after
        // each line end; GetNewRemark gives the "<ID=" entries its ReadOutPutClick parses, and
        // GetReadRemarkStr turns the shown text (one entry a line) back into the stored text.
        [Fact]
        public void Remark_ConvertsLinesLayersAndDashesAndRoundTrips()
        {
            string shown = "<攻击/FCOLOR=250#1><+5/FCOLOR=9#1>\\<——————/FCOLOR=255#1>\\<说明/FCOLOR=7#0>\\<尾/FCOLOR=7#2>";
            string stored = Util.GetNewRemark(shown, 0);
            Assert.Equal("<ID=1&<攻击/FCOLOR=250><+5/FCOLOR=9>&1><ID=2|-#255&1><ID=3&<说明/FCOLOR=7>&0><ID=4&<尾/FCOLOR=7>&2>", stored);
            Assert.Equal(stored, Util.GetNewRemark(stored, 1));
            // Ui/SetNewRemark passes layer 1 for fragments without one.
            Assert.Equal("<ID=1&<a/FCOLOR=5>&1>", Util.GetNewRemark("<a/FCOLOR=5>\\", 1));
            Assert.Equal(stored, Util.GetReadRemarkStr(stored.Replace("<ID=", "\r\n<ID=").Substring(2) + "\r\n"));
        }
    }
}
