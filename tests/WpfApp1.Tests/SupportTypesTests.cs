using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using WpfApp1.tools;
using Xunit;

namespace WpfApp1.Tests
{
    /// <summary>
    /// The small types the windows lean on (CSVHelper, IniFile, XXTEA, Texture, LogHelper,
    /// title_packer.GetSplitHeight, WipeBlackImageBlack), each called as its caller calls it on
    /// files made here.
    /// </summary>
    public class SupportTypesTests : IDisposable
    {
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "st" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { try { Directory.Delete(root, true); } catch (IOException) { } }

        string Write(string name, string text)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text, Encoding.Default);
            return path;
        }

        static Bitmap Png(int w, int h, int transparentTop)
        {
            var bm = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            for (int y = transparentTop; y < h; y++)
                for (int x = 0; x < w; x++)
                    bm.SetPixel(x, y, Color.Red);
            return bm;
        }

        // UIXlsToLua.CsvToLua: rows of string cells, quoted cells with commas, "" and line
        // breaks; an all-empty row is null and ends the table; the last line break adds no row.
        [Fact]
        public void CsvRowsHaveTheShapeUIXlsToLuaReads()
        {
            string path = Write("t.csv", "///key,id,\r\n1,\"a, \"\"b\"\"\r\nc\",\r\n,,\r\n5,x,y\r\n");
            ArrayList rows = new CSVHelper(path).GetRowAL();
            Assert.Equal(4, rows.Count);
            Assert.Equal(new[] { "///key", "id", "" }, ((ArrayList)rows[0]).Cast<string>());
            Assert.Equal(new[] { "1", "a, \"b\"\r\nc", "" }, ((ArrayList)rows[1]).Cast<string>());
            Assert.Null(rows[2]);
            Assert.Equal("5", ((ArrayList)rows[3])[0]);
        }

        // copyFile.InitFileHolder reads [category], [id], [sex] and [action]; missing keys, keys of
        // another section and a missing file give the default.
        [Fact]
        public void IniSectionsAsCopyFileReadsThem()
        {
            string ini = Write("cfg.ini", "[category]\r\ntype = player\r\n[id]\r\n12=100\r\n[sex]\r\n男=0\r\n女=1\r\n[action]\r\nrun=3\r\n");
            string dir = Path.Combine(root, "in", "12", "女", "run");
            var cp = new copyFile();
            cp.InitFileHolder(Path.Combine(root, "in"), dir, ini, Path.Combine(dir, "run_3_07.png"), root, 0);
            Assert.Equal(("player", 100, 1, "3"), (cp.category, cp.self_id, cp.default_sex, cp.self_action));

            var file = new Ini.IniFile(ini);
            Assert.Equal("d", file.IniReadValue("id", "13", "d"));
            Assert.Equal("d", file.IniReadValue("sex", "run", "d"));
            Assert.Equal("d", new Ini.IniFile(Path.Combine(root, "none.ini")).IniReadValue("id", "12", "d"));
        }

        // The published XXTEA vector (zero key, two zero words), then the byte form with the length
        // word and the 16-byte key as the xxtea-node package computes it (short and long key).
        [Fact]
        public void XxteaMatchesPublishedVectorAndByteForm()
        {
            uint[] v = new uint[2];
            Xxtea.XXTEA.Encrypt(v, new uint[4]);
            Assert.Equal(new uint[] { 0x053704ab, 0x575d8c80 }, v);

            Assert.Equal("QncB1C0rHQoZ1eRiPM4dsZtRi9pNrp7sqvX76cFXvrrIHXL6",
                Convert.ToBase64String(Xxtea.XXTEA.Encrypt(Encoding.UTF8.GetBytes("Hello World! 你好，中国！"), "1234567890")));
            Assert.Equal("d074dd96a617c8ccc7721eaf",
                BitConverter.ToString(Xxtea.XXTEA.Encrypt(Encoding.UTF8.GetBytes("xxtea"), "0123456789abcdefXYZ")).Replace("-", "").ToLower());
        }

        // A 2x2 16-bit Wzl frame exported by ImageLibraries.exportWil: Texture's rows must carry
        // the 24bpp row padding (6 bytes of pixels, 8 a row) for the colours to land right.
        [Fact]
        public void TextureRowsFitTheExportedBitmap()
        {
            var wzx = new byte[56];
            BitConverter.GetBytes(1).CopyTo(wzx, 44);
            BitConverter.GetBytes(64).CopyTo(wzx, 48);
            File.WriteAllBytes(Path.Combine(root, "o.wzx"), wzx);
            var wzl = new byte[64 + 16 + 8];
            wzl[64] = 5;
            wzl[68] = 2;
            wzl[70] = 2;
            // Stored bottom row first: red, green; then the top row: blue, white (RGB 565).
            new byte[] { 0x00, 0xF8, 0xE0, 0x07, 0x1F, 0x00, 0xFF, 0xFF }.CopyTo(wzl, 80);
            File.WriteAllBytes(Path.Combine(root, "o.wzl"), wzl);

            ImageLibraries.exportWil(root, "t", new Wzl(Path.Combine(root, "o.wzl")));
            using (var bm = new Bitmap(root + "\\t\\000000.bmp"))
            {
                Assert.Equal(Color.FromArgb(0, 0, 248), bm.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(248, 252, 248), bm.GetPixel(1, 0));
                Assert.Equal(Color.FromArgb(248, 0, 0), bm.GetPixel(0, 1));
                Assert.Equal(Color.FromArgb(0, 252, 0), bm.GetPixel(1, 1));
            }
        }

        // App.xaml.cs logs start and unhandled errors; both must reach the log file.
        [Fact]
        public void LogHelperWritesTheLogFile()
        {
            string mark = Guid.NewGuid().ToString("N");
            LogHelper.WriteLog("start " + mark);
            LogHelper.ErrorLog(null, new InvalidOperationException("boom " + mark));
            using (var fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                string log = new StreamReader(fs).ReadToEnd();
                Assert.Contains("INFO  start " + mark, log);
                Assert.Contains("InvalidOperationException: boom " + mark, log);
            }
        }

        // mapTools2d's count recommendation with 切割透明: the transparent rows above the picture;
        // a frame with no visible pixel has none to cut.
        // (PackerTitle itself names a WPF MessageBox, so Mono cannot run it.)
        [Fact]
        public void GetSplitHeightCountsTransparentTopRows()
        {
            string png = Path.Combine(root, "000000.png"), empty = Path.Combine(root, "000001.png");
            using (var bm = Png(300, 300, 40))
                bm.Save(png, ImageFormat.Png);
            using (var bm = Png(300, 300, 300))
                bm.Save(empty, ImageFormat.Png);
            Assert.Equal(40, new title_packer().GetSplitHeight(png));
            Assert.Equal(0, new title_packer().GetSplitHeight(empty));
        }

        // OutBigImg and WipeBlack's 加纯黑底: transparent pixels come out black, the rest stays;
        // an unreadable image writes nothing, which OutBigImg checks for.
        [Fact]
        public void WipeBlackImageBlackFlattensOntoBlack()
        {
            string png = Path.Combine(root, "a.png"), outPng = Path.Combine(root, "b.png");
            using (var bm = Png(4, 4, 2))
                bm.Save(png, ImageFormat.Png);
            ImageLibraries.WipeBlackImageBlack(png, outPng);
            using (var bm = new Bitmap(outPng))
            {
                Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(1, 0).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bm.GetPixel(1, 3).ToArgb());
            }

            ImageLibraries.WipeBlackImageBlack(Write("bad.png", "not a png"), Path.Combine(root, "c.png"));
            Assert.False(File.Exists(Path.Combine(root, "c.png")));
        }
    }
}
