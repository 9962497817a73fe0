using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using WpfApp1.tools;
using Xunit;

namespace WpfApp1.Tests
{
    /// <summary>
    /// Slips mended in code that runs without WPF: the Wzl 8-bit pixel read and the opaque-area
    /// rect of ImageLibraries.
    /// </summary>
    public class SlipTests
    {
        [Fact]
        public void Wzl_8bit_image_reads_each_pixel_from_its_own_byte()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wzl" + Guid.NewGuid().ToString("N"))).FullName;
            string wzl = Path.Combine(dir, "a.wzl");
            using (var w = new BinaryWriter(File.Create(Path.ChangeExtension(wzl, "wzx"))))
            {
                w.Write(new byte[44]); w.Write(1); w.Write(64);   // 44 skipped bytes, count 1, offset 64
            }
            using (var w = new BinaryWriter(File.Create(wzl)))
            {
                w.Write(new byte[64]);
                // mode 3 (8-bit), not compressed, 2 skipped, width 4, height 1, x, y, length 0 (raw)
                w.Write((byte)3); w.Write((byte)0); w.Write((short)0);
                w.Write((short)4); w.Write((short)1); w.Write((short)0); w.Write((short)0); w.Write(0);
                w.Write(new byte[] { 1, 2, 3, 4 });
            }

            byte[] rgbs = new Wzl(wzl).getTex(0).getRGBs();

            int[,] pal = Util.getPalletes();
            for (int i = 0; i < 4; i++)
                Assert.Equal(new[] { (byte)pal[i + 1, 3], (byte)pal[i + 1, 2], (byte)pal[i + 1, 1] }, new[] { rgbs[i * 3], rgbs[i * 3 + 1], rgbs[i * 3 + 2] });
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        [Fact]
        public void GetRectInfo_counts_the_opaque_pixels_inclusively()
        {
            using (var bmp = new Bitmap(10, 10, PixelFormat.Format32bppArgb))
            {
                bmp.SetPixel(2, 3, Color.Red);
                bmp.SetPixel(4, 6, Color.Red);
                var r = ImageLibraries.GetRectInfo(bmp);
                Assert.Equal(new[] { 2.0, 3.0, 3.0, 4.0 }, new[] { r.X, r.Y, r.Width, r.Height });
            }
        }
    }
}
