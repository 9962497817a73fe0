/*
 * Keeps a cache of loaded image libraries keyed by name, and writes their images to disk as image
 * files plus offset text files. get opens a .wil or .wzl library and caches it; when the given
 * path does not exist, it tries both extensions. The export methods walk a library's textures and
 * write each one as a picture and a two-line text file holding its X and Y offsets. exportOneImage
 * first stages each image as a BMP in a tempImage folder and then converts it to PNG; deleteTemp
 * removes that folder afterwards. The other methods load an image file, pass it through one of the
 * pixel converters and save the result. Each converter works on a 32bpp ARGB byte copy in B,G,R,A
 * order; GeneralConvert, GeneralConvert2, GeneralConvert4 and GeneralConvertShadow dispose the
 * bitmap they are given and return a new one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System;
using WpfApp1.tools;

namespace WpfApp1
{
    class ImageLibraries
    {
        /// <summary>
        /// Keyed by the caller's library name, not by path. Once a name is stored, get returns that
        /// library for any later path until remove drops the name. The field is static, so every
        /// caller shares it for the life of the process.
        /// </summary>
        private static Dictionary<string, ImageLibrary> libraries = new Dictionary<string, ImageLibrary>();

        /// <summary>
        /// 加载一个图像库
        /// </summary>
        public static ImageLibrary get(string libName, string libPath)
        {
            // A cache hit returns before the file system is touched, so libPath is ignored for a
            // name that is already loaded.
            if (libraries.ContainsKey(libName))
                return libraries[libName];

            if (File.Exists(libPath))
            {
                string ext = Path.GetExtension(libPath);
                // The extension is lowercased, so ".WIL" and ".Wzl" match too. An existing file
                // with any other extension falls through to return null without trying either
                // loader.
                if (ext.ToLower() == ".wil")
                {
                    var il = new Wil(libPath);
                    // A library that fails to load is not cached, so a later call with the same
                    // name tries again.
                    if (il.isLoaded())
                    {
                        libraries.Add(libName, il);
                        return il;
                    }
                }
                else if (ext.ToLower() == ".wzl")
                {
                    var il = new Wzl(libPath);
                    if (il.isLoaded())
                    {
                        libraries.Add(libName, il);
                        return il;
                    }
                }
            }
            else
            {
                // When libPath does not exist, the .wil form is tried before the .wzl form. For a
                // missing "data\Hum" this opens "data\Hum.wil" if it loads, and otherwise
                // "data\Hum.wzl".
                var wil = new Wil(Path.ChangeExtension(libPath, "wil"));
                if (wil.isLoaded())
                {
                    libraries.Add(libName, wil);
                    return wil;
                }

                var wzl = new Wzl(Path.ChangeExtension(libPath, "wzl"));
                if (wzl.isLoaded())
                {
                    libraries.Add(libName, wzl);
                    return wzl;
                }
            }
            // Null means no loader succeeded. Callers such as exportWil and exportOneImage then
            // return at once.
            return null;
        }

        /// <summary>
        /// 移除图像库
        /// </summary>
        public static void remove(string libName)
        {
            // Unknown names are a no-op. Removal only drops the cache entry; the library object
            // itself is not disposed here.
            if (libraries.ContainsKey(libName))
                libraries.Remove(libName);
        }

        /// <summary>
        /// 从一个WIL图像库导出图像和偏移信息至指定目录
        /// </summary>
        /// <param name="dir">要导出的目录</param>
        /// <param name="ilName">图像库名字</param>
        /// <param name="il">图像库</param>        
        public static void exportWil(string dir, string ilName, ImageLibrary il)
        {
            if (il == null)
                return;

            // The output layout is dir\ilName\<name>.bmp plus
            // dir\ilName\<offsetDicName>\<name>.txt. Both are named by Util.formatImageName(i), so
            // the image and its offsets pair up by file name.
            string libDir = dir + "\\" + ilName;
            if (!Directory.Exists(libDir))
                Directory.CreateDirectory(libDir);

            string offsetDir = libDir + "\\" + Util.offsetDicName;
            if (!Directory.Exists(offsetDir))
                Directory.CreateDirectory(offsetDir);

            for (int i = 0; i < il.getImageCount(); i++)
            {
                var tex = il.getTex(i);
                string imageName = Util.formatImageName(i);

                // An index with no texture still gets a 1x1 placeholder bitmap and a 0,0 offset
                // file. That way every index from 0 to count-1 ends up with both files and the
                // numbering has no gaps.
                if (tex == null)
                {
                    var bitmap = new Bitmap(1, 1, PixelFormat.Format32bppRgb);
                    var bmpPath = libDir + "\\" + imageName + ".bmp";
                    bitmap.Save(bmpPath);
                    bitmap.Dispose();

                    var sw = File.CreateText(offsetDir + "\\" + imageName + ".txt");
                    sw.WriteLine(0);
                    sw.WriteLine(0);
                    sw.Close();
                    continue;
                }

                var info = il.getImageInfo(i);
                int w = info.getWidth();
                int H = info.getHeight();

                byte[] RGBs = tex.getRGBs();
                // The bitmap size comes from the image info, not from the length of the pixel
                // data. The Math.Min copy below bridges any difference between the two.
                Bitmap bm = new Bitmap(w, H, PixelFormat.Format24bppRgb);
                var rectangle = new Rectangle(0, 0, bm.Width, bm.Height);
                var data = bm.LockBits(rectangle, ImageLockMode.ReadWrite, bm.PixelFormat);
                var ptr = data.Scan0;

                // Copies no more than the locked buffer holds, so short or long pixel data neither
                // overruns nor fails. getRGBs gives 3 bytes a pixel in rows padded to 4 bytes, the
                // layout of this 24bpp bitmap.
                int copyLength = Math.Min(RGBs.Length, Math.Abs(data.Stride) * data.Height);
                Marshal.Copy(RGBs, 0, ptr, copyLength);
                bm.UnlockBits(data);

                var bPath = libDir + "\\" + imageName + ".bmp";
                bm.Save(bPath);

                bm.Dispose();

                var sw2 = File.CreateText(offsetDir + "\\" + imageName + ".txt");
                // The offset file holds X on the first line and Y on the second. The (int) cast
                // drops any fraction.
                sw2.WriteLine((int)info.getOffsetX());
                sw2.WriteLine((int)info.getOffsetY());
                sw2.Close();
            }
        }

        public static void SetBlackImage(string pngPath)
        {
            // A Bitmap built from a path keeps the file open. GeneralConvert disposes this bitmap
            // and returns a new one, which releases the file so the Save below can overwrite the
            // same path.
            Bitmap bm = new Bitmap(pngPath);

            // Pure black pixels become fully transparent, and the source file is replaced in
            // place.
            bm = GeneralConvert(bm, Color.Black);
            if (bm != null)
            {
                bm.Save(pngPath);
            }
            bm.Dispose();
        }

        public static void WipeBlackImage(string intPath, string outPath)
        {           
            string imageName = intPath;
            string newImagePath = outPath;
            var ext = Path.GetExtension(newImagePath);
            // The comparison is case sensitive, so "out.PNG" is also renamed to "out.png". Any
            // other extension is swapped for .png.
            if (ext != ".png")
            {
                newImagePath = Path.ChangeExtension(newImagePath, ".png");
            }
            // The file is read through a stream that is closed straight away, and the picture is
            // copied into a new Bitmap at 167. The source file is therefore not held open while
            // the output is written.
            FileStream fs = File.Open(imageName, FileMode.Open);
            Image img = Image.FromStream(fs);
            fs.Close();
            Bitmap bm = new Bitmap(img);

            // Pixels whose RGB is exactly 0,0,0 get alpha 0; every other pixel keeps its colour
            // and alpha.
            bm = GeneralConvert(bm,Color.Black);
            if (bm != null)
            {
                bm.Save(newImagePath);
                bm.Dispose();
            }
            else
            {
                // This fallback copies the source unchanged. It overwrites an existing output
                // file, because overwrite is true.
                File.Copy(imageName, newImagePath, true);
            }
            
            img.Dispose();
            img = null;
        }

        /// <summary>
        /// 加纯黑底 (WipeBlack's button, OutBigImg's cache copy): saves the image drawn over black
        /// at outPath, so transparent areas come out black; the size is unchanged. An image that
        /// cannot be read or saved is skipped and nothing is written.
        /// </summary>
        public static void WipeBlackImageBlack(string inPng, string outPath)
        {
            try
            {
                // The false argument loads the image without colour management.
                var sourcerImg = new Bitmap(inPng, false);
                var newImg = new Bitmap(sourcerImg.Width, sourcerImg.Height);
                // Every pixel is first set to black, then the source is drawn over it.
                for (var i = 0; i < newImg.Width; i++)
                {
                    for (var p = 0; p < newImg.Height; p++)
                    {
                        newImg.SetPixel(i, p, Color.Black);
                    }
                }

                var g = Graphics.FromImage(newImg);
                // Drawing with alpha blending over the black fill makes a fully transparent pixel
                // come out black. A partly transparent pixel comes out mixed with black.
                g.DrawImage(sourcerImg, new Rectangle(0, 0, sourcerImg.Width, sourcerImg.Height), new Rectangle(0, 0, sourcerImg.Width, sourcerImg.Height), GraphicsUnit.Pixel);
                newImg.Save(outPath);
                g.Dispose();
                sourcerImg.Dispose();
                newImg.Dispose();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Behaves the same as the two-argument overload, but the output path is built as
        /// outPath\name.png instead of being derived from a given file name.
        /// </summary>
        public static void WipeBlackImage(string intPath, string outPath,string name)
        {
            string imageName = intPath;
            string newImagePath = outPath + @"\" + name + ".png"; ;
            FileStream fs = File.Open(imageName, FileMode.Open);
            Image img = Image.FromStream(fs);
            fs.Close();
            Bitmap bm = new Bitmap(img);

            bm = GeneralConvert(bm, Color.Black);
            if (bm != null)
            {
                bm.Save(newImagePath);
                bm.Dispose();
            }
            else
            {
                File.Copy(imageName, newImagePath, true);
            }            
            img.Dispose();
            img = null;
        }

        /// <summary>
        /// Unlike the other overloads, newImagePath is used exactly as given, with no .png added.
        /// GeneralConvert2 treats near-black pixels as transparent, not just pure black.
        /// </summary>
        public static void WipeBlackImage2(string imageName, string newImagePath, int blackExtent)
        {          
            FileStream fs = File.Open(imageName, FileMode.Open);
            Image img = Image.FromStream(fs);
            fs.Close();
            Bitmap bm = new Bitmap(img);

            // With blackExtent 10, a pixel with R,G,B of 8,5,10 becomes transparent, while 11,0,0
            // is kept.
            bm = GeneralConvert2(bm, blackExtent);
            if (bm != null)
            {
                bm.Save(newImagePath);
                bm.Dispose();
            }
            else
            {
                File.Copy(imageName, newImagePath, true);
            }

            img.Dispose();
            img = null;
        }

        /// <summary>
        /// Only exact magenta (255,0,255) is made transparent here, not black.
        /// </summary>
        public static void WipeBlackImage3(string intPath, string outPath, string name)
        {
            string imageName = intPath;
            string newImagePath = outPath + @"\" + name + ".png"; ;
            FileStream fs = File.Open(imageName, FileMode.Open);
            Image img = Image.FromStream(fs);
            fs.Close();
            Bitmap bm = new Bitmap(img);

            bm = GeneralConvert(bm, Color.FromArgb(255,255,0,255));
            if (bm != null)
            {
                bm.Save(newImagePath);
                bm.Dispose();
            }
            else
            {
                File.Copy(imageName, newImagePath, true);
            }
            img.Dispose();
            img = null;
        }

        public static void WipeBlackImage4(string imageName, string newImagePath, int blackExtent)
        {
            FileStream fs = File.Open(imageName, FileMode.Open);
            Image img = Image.FromStream(fs);
            fs.Close();
            Bitmap bm = new Bitmap(img);

            // A near-magenta key: with blackExtent 5, a pixel with R,G,B of 250,0,252 becomes
            // transparent, while 250,1,255 is kept because green must be exactly 0.
            bm = GeneralConvert4(bm, blackExtent);
            if (bm != null)
            {
                bm.Save(newImagePath);
                bm.Dispose();
            }
            else
            {
                File.Copy(imageName, newImagePath, true);
            }

            img.Dispose();
            img = null;
        }

        public static void WipeBlackImageShadow(string intPath, string outPath, string name)
        {
            string imageName = intPath;
            string newImagePath = outPath + @"\" + name + ".png";
            FileStream fs = File.Open(imageName, FileMode.Open);
            Image img = Image.FromStream(fs);
            fs.Close();
            Bitmap bm = new Bitmap(img);

            // Every visible pixel becomes black with alpha 120, which turns a sprite into a flat
            // translucent silhouette.
            bm = GeneralConvertShadow(bm, 120);
            if (bm != null)
            {
                bm.Save(newImagePath);
                bm.Dispose();
            }
            else
            {
                File.Copy(imageName, newImagePath, true);
            }
            img.Dispose();
            img = null;
        }

        public static unsafe Bitmap GeneralConvertShadow(Bitmap mybm, byte shadowColor = 120)
        {
            //锁定位图数据
            BitmapData mybmData = mybm.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // With 32bpp ARGB, each row is exactly Width*4 bytes with no padding. That lets one
            // flat array of Width*Height*4 bytes hold the whole image, with pixel n starting at
            // byte n*4.
            byte[] myByte = new byte[mybm.Width * mybm.Height * 4];
            //创建数组以存储位图数据            
            System.Runtime.InteropServices.Marshal.Copy(mybmData.Scan0, myByte, 0, myByte.Length);
            fixed (byte* p = &myByte[0])
            {
                for (int i = 0; i < myByte.Length; i += 4)
                {
                    // Fully transparent pixels are left untouched, so the outline of the
                    // silhouette follows the source's alpha.
                    if (p[i + 3] != 0)
                    {
                        p[i] = 0;
                        p[i + 1] = 0;
                        p[i + 2] = 0;
                        
                        // The original alpha is replaced, not scaled. A pixel with alpha 30 also
                        // ends up at shadowColor.
                        p[i + 3] = shadowColor;
                    }
                }
            }
            // The edits were made to the managed array, not to the locked buffer, so the input's
            // pixels stay unchanged. Only the new bitmap below receives the edited bytes.
            mybm.UnlockBits(mybmData);

            Bitmap mbitmap = new Bitmap(mybm.Width, mybm.Height);
            mybmData = mbitmap.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(myByte, 0, mybmData.Scan0, myByte.Length);
            // The input is disposed here, so the caller must use only the returned bitmap.
            mybm.Dispose();
            mbitmap.UnlockBits(mybmData);
            return mbitmap;
        }

        /// <summary>
        /// Re-encodes any image that GDI+ can read as outPath\name.png, without changing its
        /// pixels.
        /// </summary>
        public static void BmpToPng(string intPath, string outPath, string name)
        {
            string imageName = intPath;
            string newImagePath = outPath + @"\" + name + ".png"; ;
            FileStream fs = File.Open(imageName, FileMode.Open);
            Image img = Image.FromStream(fs);
            fs.Close();
            Bitmap bm = new Bitmap(img);

            if (bm != null)
            {
                bm.Save(newImagePath);
                bm.Dispose();
            }
            else
            {
                File.Copy(imageName, newImagePath, true);
            }
            img.Dispose();
            img = null;
        }


        public static void deleteTemp(string dir, string ilName)
        {            
            string libDir = dir + "\\" + ilName;
            string tempImageDir = libDir + @"\tempImage";
            try
            {
                if (Directory.Exists(tempImageDir))
                {
                    // The recursive delete removes the tempImage folder that exportOneImage fills,
                    // together with everything in it. The library folder and its outputs stay in
                    // place.
                    Directory.Delete(tempImageDir,true);
                 
                }
            }
            catch(Exception e)
            {
                // A failure, such as a locked file, is reported in a message box instead of being
                // thrown to the caller.
                MessageBox.Show("e==="+e.Message);
            }
        }

        /// <summary>
        /// 从一个WIL图像库导出一个图像至指定目录
        /// </summary>
        /// <param name="dir">要导出的目录</param>
        /// <param name="ilName">图像库名字</param>
        /// <param name="il">图像库</param>
        /// <param name="i">图像索引</param>
        /// <param name="isImageMis">是否按亮度生成透明度</param>
        /// <param name="isDelEmpty">是否跳过空图像</param>
        public static void exportOneImage(string dir, string ilName,
            ImageLibrary il, int i, bool? isImageMis, bool? isDelEmpty)
        {
            if (il == null)
                return;

            // Negative indexes return without writing anything.
            if (i < 0 || i > il.getImageCount())
                return;

            string libDir = dir + "\\" + ilName;
            if (!Directory.Exists(libDir))
                Directory.CreateDirectory(libDir);

            string offsetDir = libDir + "\\" + Util.offsetDicName;
            if (!Directory.Exists(offsetDir))
                Directory.CreateDirectory(offsetDir);

            // Each image is first saved here as a BMP and then read back, so the conversion to PNG
            // works from a file. deleteTemp clears this folder afterwards.
            string tempImageDir = libDir + @"\tempImage";
            if (!Directory.Exists(tempImageDir))
                Directory.CreateDirectory(tempImageDir);


            var tex = il.getTex(i);
            string imageName = Util.formatImageName(i);

            if (tex == null)
            {
                // When isDelEmpty is true, an index with no texture produces no PNG and no offset
                // file at all, so the output numbering can have gaps.
                if (isDelEmpty == true)
                {
                    return; 
                }                
                
                // The 1x1 placeholder goes through the same save, reload and GeneralConvert steps
                // as a real image. A black placeholder pixel therefore ends up with alpha 0 in the
                // PNG.
                var bitmap = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
                var bmpPath = tempImageDir + "\\" + imageName + ".bmp";
                bitmap.Save(bmpPath);
                bitmap.Dispose();

                FileStream fs = File.Open(bmpPath, FileMode.Open);
                // Clone copies the decoded image, and the Bitmap built from it is the one passed
                // into GeneralConvert, which disposes it.
                Bitmap bm = new Bitmap(Image.FromStream(fs).Clone() as Image);

                var newImg = ImageLibraries.GeneralConvert(bm, Color.Black);
                newImg.Save(libDir + "\\" + imageName + ".png");
                newImg.Dispose();
                fs.Close();

                var sw = File.CreateText(offsetDir + "\\" + imageName + ".txt");
                sw.WriteLine(0);
                sw.WriteLine(0);
                sw.Close();
                return;
            }

            var info = il.getImageInfo(i);
            int w = info.getWidth();
            int H = info.getHeight();
            byte[] RGBs = tex.getRGBs();

            // Very short pixel data that is all zero is treated as empty and skipped whatever
            // isDelEmpty says. For example, 12 zero bytes are skipped, while 12 bytes with one
            // nonzero byte are exported.
            if (RGBs.Length < 20)
            {
                if (!RGBs.Any(x => x != 0))
                    return;
            }
            

            // The pixel data is copied into a 24bpp bitmap sized from the image info. The Math.Min
            // below keeps the copy within the locked buffer.
            Bitmap bm2 = new Bitmap(w, H, PixelFormat.Format24bppRgb);
            var rectangle2 = new Rectangle(0, 0, bm2.Width, bm2.Height);
            var data2 = bm2.LockBits(rectangle2, ImageLockMode.ReadWrite, bm2.PixelFormat);
            var ptr2 = data2.Scan0;

            int copyLength2 = Math.Min(RGBs.Length, Math.Abs(data2.Stride) * data2.Height);
            Marshal.Copy(RGBs, 0, ptr2, copyLength2);
            bm2.UnlockBits(data2);


            var imgPath = tempImageDir + "\\" + imageName + ".bmp";
            bm2.Save(imgPath);
            bm2.Dispose();

            FileStream fs2 = File.Open(imgPath, FileMode.Open);
            var newImg2 = new Bitmap(Image.FromStream(fs2).Clone() as Image);
            // Pure black is keyed out first, so a library's black background becomes transparent
            // in the PNG.
            newImg2 = GeneralConvert(newImg2, Color.Black);
            if (isImageMis == true)
            {
                // MagicConvert recomputes alpha for every pixel from its lightness, replacing the
                // result of the black keying. Black still ends at alpha 0, because its lightness
                // is 0.
                var newTemp = MagicConvert(newImg2, 2);
                newTemp.Save(libDir + "\\" + imageName + ".png");
                newTemp.Dispose();
            }
            else
            {
                newImg2.Save(libDir + "\\" + imageName + ".png");
                newImg2.Dispose();
            }

            fs2.Close();

            // The offset file is written only on this path and for the empty placeholder. The
            // skipped cases above leave no offset file.
            var sw2 = File.CreateText(offsetDir + "\\" + imageName + ".txt");
            sw2.WriteLine((int)info.getOffsetX());
            sw2.WriteLine((int)info.getOffsetY());
            sw2.Close();
        }                      
         
        //去除指定颜色
        public static unsafe System.Drawing.Bitmap GeneralConvert(System.Drawing.Bitmap mybm,System.Drawing.Color keycolor)
        {
            //锁定位图数据
            BitmapData mybmData = mybm.LockBits(new
                Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            
            // Stride equals Width*4 for 32bpp, so this array covers the locked buffer exactly.
            byte[] myByte = new byte[mybm.Width * mybm.Height * 4]; 
            
            System.Runtime.InteropServices.Marshal.Copy(mybmData.Scan0, myByte, 0, myByte.Length);//将位图数据复制到数组中
          
            int fourJudge = mybm.Size.Width;
            fixed (byte* p = &myByte[0])
            {
                for (var i = 0; i < myByte.Length; i += 4) 
                {                                     
                    byte b = p[i];
                    byte g = p[i + 1];
                    byte r = p[i + 2];
                    byte a = p[i + 3];
                    
                    // Only R, G and B are compared. The key's alpha and the pixel's current alpha
                    // play no part. With a black key, 0,0,0 matches and 1,0,0 does not.
                    bool rgbEqLv = keycolor.R == r && keycolor.G == g && keycolor.B == b;
                    
                    // A matching pixel keeps its colour bytes and loses only its alpha. An
                    // unrendered transparent pixel therefore still holds the key colour.
                    p[i + 3] = rgbEqLv ? (byte)0 : p[i + 3];               
                }
            }
            mybm.UnlockBits(mybmData);

            // The edited bytes go into this new bitmap. The input's own locked data was left
            // untouched.
            Bitmap mbitmap = new Bitmap(mybm.Width, mybm.Height);
            mybmData = mbitmap.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            System.Runtime.InteropServices.Marshal.Copy(myByte, 0, mybmData.Scan0, myByte.Length);
            
            // The input is disposed, so callers must switch to the return value; the Wipe* methods
            // reassign their variable for this reason.
            mybm.Dispose();
            mbitmap.UnlockBits(mybmData);
            return mbitmap;
        }

        //黑色处理
        public static unsafe System.Drawing.Bitmap GeneralConvert2(System.Drawing.Bitmap mybm, int blackExtent)
        {
            //锁定位图数据
            BitmapData mybmData = mybm.LockBits(new
                Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] myByte = new byte[mybm.Width * mybm.Height * 4];
            //创建数组以存储位图数据            
            System.Runtime.InteropServices.Marshal.Copy(mybmData.Scan0, myByte, 0, myByte.Length);//将位图数据复制到数组中
            fixed (byte* p = &myByte[0])
            {
                for (int i = 0; i < myByte.Length; i += 4)
                {
                    var b = p[i];
                    var g = p[i + 1];
                    var r = p[i + 2];
                    var a = p[i + 3];
                    bool rgbEqLv = false;
                    // Each channel is compared as at most blackExtent, so blackExtent 0 keys out
                    // only pure black. Alpha is not checked.
                    if (r <= blackExtent && g <= blackExtent && b <= blackExtent)
                    {
                        rgbEqLv = true;
                    }

                    p[i + 3] = rgbEqLv ? (byte)0 : p[i + 3];
                }
            }
            mybm.UnlockBits(mybmData);

            Bitmap mbitmap = new Bitmap(mybm.Width, mybm.Height);
            mybmData = mbitmap.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            System.Runtime.InteropServices.Marshal.Copy(myByte, 0, mybmData.Scan0, myByte.Length);
            mybm.Dispose();
            mbitmap.UnlockBits(mybmData);
            return mbitmap;
        }

        //品红处理
        public static unsafe System.Drawing.Bitmap GeneralConvert4(System.Drawing.Bitmap mybm, int blackExtent)
        {
            //锁定位图数据
            BitmapData mybmData = mybm.LockBits(new
                Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] myByte = new byte[mybm.Width * mybm.Height * 4];
            //创建数组以存储位图数据            
            System.Runtime.InteropServices.Marshal.Copy(mybmData.Scan0, myByte, 0, myByte.Length);//将位图数据复制到数组中
            fixed (byte* p = &myByte[0])
            {
                for (int i = 0; i < myByte.Length; i += 4)
                {
                    var b = p[i];
                    var g = p[i + 1];
                    var r = p[i + 2];
                    var a = p[i + 3];
                    bool rgbEqLv = false;
                    // 255 - blackExtent sets the floor for red and blue. blackExtent 0 therefore
                    // keys out only exact 255,0,255.
                    if (r >= 255 - blackExtent && g == 0 && b >= 255 - blackExtent)
                    {
                        rgbEqLv = true;
                    }

                    p[i + 3] = rgbEqLv ? (byte)0 : p[i + 3];
                }
            }
            mybm.UnlockBits(mybmData);

            Bitmap mbitmap = new Bitmap(mybm.Width, mybm.Height);
            mybmData = mbitmap.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            System.Runtime.InteropServices.Marshal.Copy(myByte, 0, mybmData.Scan0, myByte.Length);
            mybm.Dispose();
            mbitmap.UnlockBits(mybmData);
            return mbitmap;
        }

        /// <summary>
        /// Replaces each pixel's alpha with its HSL lightness multiplied by thresholdvalue and
        /// capped at 255, so dark areas fade out and bright areas stay. Unlike the other
        /// converters, this one does not dispose the bitmap it is given.
        /// </summary>
        public static unsafe System.Drawing.Bitmap MagicConvert(System.Drawing.Bitmap mybm, double thresholdvalue = 2)
        {
            //锁定位图数据
            BitmapData mybmData = mybm.LockBits(new
                Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] myByte = new byte[mybm.Width * mybm.Height * 4];
            //创建数组以存储位图数据            
            System.Runtime.InteropServices.Marshal.Copy(mybmData.Scan0, myByte, 0, myByte.Length);//将位图数据复制到数组中
            fixed (byte* p = &myByte[0])
            {
                for (var i = 0; i < myByte.Length; i += 4)
                {
                    var b = p[i];
                    var g = p[i + 1];
                    var r = p[i + 2];
                    var a = p[i + 3];

                    float rg = (float)r / 255.0f;
                    float gg = (float)g / 255.0f;
                    float bg = (float)b / 255.0f;
                    float max = rg;
                    float min = rg;
                    if (gg > max)
                        max = gg;
                    if (bg > max)
                        max = bg;
                    if (gg < min)
                        min = gg;
                    if (bg < min)
                        min = bg;
                    // Lightness is (max+min)/2, scaled back to 0..255 and truncated before the
                    // multiplication. For pure red (255,0,0) this is 127.5, truncated to 127,
                    // times 2 is 254. For white it is 255*2 = 510, which the cap below brings to
                    // 255.
                    double sum = (int)((max + min) / 2.0f * 255) * thresholdvalue;
                    // The cast is applied after the cap, so the byte never wraps. Colour bytes are
                    // kept, and only alpha changes.
                    p[i + 3] = (byte)((sum > 255) ? 255 : sum);
                }
            }
            mybm.UnlockBits(mybmData);

            // The returned bitmap is separate from the input. Both need disposing by the caller.
            Bitmap bitmap = new Bitmap(mybm.Width, mybm.Height);
            mybmData = bitmap.LockBits(new Rectangle(new System.Drawing.Point(0, 0), mybm.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            System.Runtime.InteropServices.Marshal.Copy(myByte, 0, mybmData.Scan0, myByte.Length);
            bitmap.UnlockBits(mybmData);
            return bitmap;
        }


        /// <summary>
        /// Returns the bounding box of the pixels with nonzero alpha. Width and height count the
        /// pixels, so a single visible pixel at (3,5) yields Rect(3,5,1,1).
        /// </summary>
        public static unsafe Rect GetRectInfo(System.Drawing.Bitmap mybm)
        {
            //锁定位图数据
            BitmapData mybmData = mybm.LockBits(new
                Rectangle(new System.Drawing.Point(0, 0), mybm.Size),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // The bitmap is read but never changed. The flat indexing below relies on 32bpp rows
            // having no padding.
            byte[] myByte = new byte[mybm.Width * mybm.Height * 4];
            //创建数组以存储位图数据            
            System.Runtime.InteropServices.Marshal.Copy(mybmData.Scan0, myByte, 0, myByte.Length);//将位图数据复制到数组中

            // The minimums start at int.MaxValue and the maximums at 0, so the first visible pixel
            // sets all four bounds.
            int x0 = int.MaxValue;
            int x1 = 0;
            int y0 = int.MaxValue;
            int y1 = 0;
            fixed (byte* p = &myByte[0])
            {
                double numPixel = 0;
                for (var i = 0; i < myByte.Length; i += 4)
                {
                    var b = p[i];
                    var g = p[i + 1];
                    var r = p[i + 2];
                    var a = p[i + 3];

                    if (a != 0)
                    {
                        // numPixel counts pixels, not bytes. In a 10-pixel-wide image, byte index
                        // 136 is pixel 34, which gives column 4 and row 3.
                        int col = (int)(numPixel % mybm.Width);
                        int row = (int)Math.Floor(numPixel / mybm.Width);
                        if (col < x0)
                        {
                            x0 = col;
                        }
                        if (col > x1)
                        {
                            x1 = col;
                        }
                        if (row < y0)
                        {
                            y0 = row;
                        }
                        if (row > y1)
                        {
                            y1 = row;
                        }
                    }
                    numPixel++;
                }
            }
            mybm.UnlockBits(mybmData);
            // If no pixel is visible, x0 stays at int.MaxValue and the width comes out as 1 -
            // int.MaxValue. The WPF Rect constructor throws on a negative size, so a fully
            // transparent bitmap ends in an exception here.
            return new Rect(x0, y0, x1 - x0 + 1, y1 - y0 + 1);
        }
    }
}
