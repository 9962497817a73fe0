using Ionic.Zlib;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace WpfApp1.tools
{
    //
    // Implements Wzl methods
    //
    abstract class ImageLibrary
    {
        public abstract int getImageCount();
        public abstract ImageInfo getImageInfo(int index);
        public abstract Texture getTex(int index);
        public abstract bool isLoaded();
    }
    // Implements ImageLibrary with Wzl
    class Wzl : ImageLibrary
    {
        /// <summary>
        /// The wzl stream stays open after loading because getTex seeks and reads it for each
        /// image; the wzx index is closed once read.
        /// </summary>
        private BinaryReader _reader_wzl = null;
        private BinaryReader _reader_wzx = null;
        private String wzlPath;
        private String wzxPath;
        private FileStream br_wzl;
        private FileStream br_wzx;
        private int imageCount;
        private long[] offsetList;
        private int[] lengthList;
        private ImageInfo[] imageInfos;
        private bool loaded;
        private byte[] bytes;
        /// Constructor


        public Wzl(string path)
        {
            Console.WriteLine(path);
            wzlPath = path;
            wzxPath = System.IO.Path.ChangeExtension(path, "wzx");
            loaded = false;
            imageCount = 0;
            // Loading happens here; on failure a message is shown, loaded stays false, and getTex
            // and getImageInfo return null.
            readWzl();


        }

        public void readWzl()
        {
            try
            {
                br_wzl = new FileStream(wzlPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                _reader_wzl = new BinaryReader(br_wzl);
            }
            catch (IOException e)
            {
                 System.Windows.Forms.MessageBox.Show(e.Message, "错误提示");
                return;
            }
            try
            {
                br_wzx = new FileStream(wzxPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "错误提示");
                return;
            }
            try
            {
                // The first 44 bytes of the wzx are skipped; the image count follows, then one
                // little-endian 4-byte offset per image.
                byte[] bf = new byte[44];
                br_wzx.Read(bf, 0, 44);
                imageCount = Util.readIntLE(br_wzx);
                // Each offset takes 4 bytes, so the count is capped by the bytes left: with a
                // 1000-byte file at position 48, at most 238.
                if (imageCount < 0 || imageCount > (br_wzx.Length - br_wzx.Position) / 4)
                {
                    imageCount = 0;
                    br_wzx.Close();
                    throw new InvalidDataException("wzx 索引数量无效");
                }
                offsetList = new long[imageCount];
                for (int i = 0; i < imageCount; i++)
                {
                    offsetList[i] = Util.readIntLE(br_wzx);
                }
                br_wzx.Close();
                imageInfos = new ImageInfo[imageCount];
                lengthList = new int[imageCount];
                //****解析文件***************************
                for (int index = 0; index < imageCount; index++)
                {
                    long offset = offsetList[index];
                    // Offsets of 48 or below, or with fewer than 16 bytes after them, become null
                    // entries so indexes still line up with the index file.
                    if (offset <= 48)
                    {
                        imageInfos[index] = null;
                        continue;

                    }
                    if (offset + 16 > (int)br_wzl.Length)
                    {
                        imageInfos[index] = null;
                        continue;
                    }

                    ImageInfo imageInfo = new ImageInfo();
                    br_wzl.Seek(offset, SeekOrigin.Begin);
                    // 16-byte header: mode byte (0x05 gives 16-bit, anything else 8-bit),
                    // compressed flag, 2 skipped bytes, unsigned width and height, signed X and Y
                    // offsets, then a 4-byte data length; 1+1+2+2+2+2+2+4 = 16, matching offset +
                    // 16 in getTex.
                    imageInfo.setColorBit((byte)(br_wzl.ReadByte() == 0x05 ? 16 : 8));
                    imageInfo.wzlCompressed = (br_wzl.ReadByte() != 0);
                    br_wzl.Seek(2, SeekOrigin.Current);
                    imageInfo.setWidth(Util.readUnsignedShortLE(br_wzl));
                    imageInfo.setHeight(Util.readUnsignedShortLE(br_wzl));
                    imageInfo.setOffsetX(Util.readShortLE(br_wzl));
                    imageInfo.setOffsetY(Util.readShortLE(br_wzl));
                    imageInfos[index] = imageInfo;
                    imageInfo.setLength(Util.readIntLE(br_wzl));
                    
                    // don't close stream
                }
                loaded = true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "错误提示");
            }
        }
        /// Method

        public override Texture getTex(int index)
        {
            if (!loaded) return null;
            if (index < 0) return null;
            if (index >= imageCount) return null;
            if (imageInfos[index] == null) return null;
            try
            {
                ImageInfo imageInfo = imageInfos[index];
                long offset = offsetList[index];
                int length = imageInfo.getLength();
                br_wzl.Seek(offset + 16, SeekOrigin.Begin);
                // The data length must fit in the rest of the file, otherwise no texture is
                // returned.
                if (length < 0 || length > br_wzl.Length - br_wzl.Position) return null;
                // Length 0 means raw pixels: width*height bytes, twice that for 16-bit, e.g.
                // 100×50 at 16-bit reads 10000 bytes.
                if (length == 0)
                {
                    int bytelength = 0;
                    if (imageInfo.getbo16bit())
                    {
                        bytelength = imageInfo.getWidth() * imageInfo.getHeight() * 2;
                    }
                    else
                    {
                        bytelength = imageInfo.getWidth() * imageInfo.getHeight();
                    }
                    bytes = _reader_wzl.ReadBytes(bytelength);
                }
                else
                {
                    using (MemoryStream mst = new MemoryStream())
                     {
                        using (ZlibStream zlStream = new ZlibStream(mst, CompressionMode.Decompress))
                        {
                            zlStream.Write(_reader_wzl.ReadBytes(length), 0, length);
                            bytes = mst.ToArray();
                        }
                    }
                }
                int[,] palletes = Util.getPalletes();
                int bytesIndex = 0;
                // Output is 3 bytes per pixel in B, G, R order, zero-filled.
                byte[] file = new byte[imageInfo.getWidth() * imageInfo.getHeight() * 3];
                // Source rows fill output rows from the last upward, so the first stored row lands
                // at the bottom.
                for (int j = imageInfo.getHeight() - 1; j >= 0; j--)
                {
                    for (int i = 0; i < (imageInfo.getWidth()); i++)
                    {
                        if (imageInfo.getColorBit() == 8)
                        {
                            if (i == 0)
                            {
                                // Util.skipBytes adds a per-row adjustment at the start of every
                                // row.
                                bytesIndex += Util.skipBytes(8, imageInfo.getWidth());
                            }

                            int pixelIndex = (i + j * imageInfo.getWidth()) * 3;
                            int color = bytes[bytesIndex++] & 0xFF;
                            file[pixelIndex + 0] = (byte)palletes[color, 3];
                            file[pixelIndex + 1] = (byte)palletes[color, 2];
                            file[pixelIndex + 2] = (byte)palletes[color, 1];
                        }
                        else if (imageInfo.getColorBit() == 16)
                        {
                            try
                            {
                                // Once the data runs out, reading stops and the remaining pixels
                                // stay zero.
                                if (bytesIndex < bytes.Length)
                                {
                                    if (i == 0)
                                    {
                                        bytesIndex += Util.skipBytes(16, imageInfo.getWidth());
                                    }
                                    int color = bytes[bytesIndex++] + (bytes[bytesIndex++] << 8);

                                    // RGB565 expansion: 0xF800 gives R 248, 0x07E0 gives G 252,
                                    // 0x001F gives B 248; the low bits stay zero, so white reads
                                    // as 248, 252, 248.
                                    byte R = (byte)((color & 0xF800) >> 8);
                                    byte G = (byte)((color & 0x07E0) >> 3);
                                    byte B = (byte)((color & 0x001F) << 3);
                                    int pixelIndex = (i + j * imageInfo.getWidth()) * 3;
                                    file[pixelIndex + 0] = B;
                                    file[pixelIndex + 1] = G;
                                    file[pixelIndex + 2] = R;
                                }
                             }
                            catch (Exception e)
                            {
                                System.Windows.Forms.MessageBox.Show(e.Message, "错误:");

                               
                            }

                        }
                    }
                }
                Texture texture = new Texture(file, imageInfo.getWidth(), imageInfo.getHeight(), false);
                return texture;
            }
            catch (Exception e)
            {
                // Any failure while decoding yields null instead of an exception.
                return null;
            }
        }
        private int convert16bitTo32bit3(int color)
        {
            byte R = (byte)((color & 0xF800) >> 8);
            byte G = (byte)((color & 0x07E0) >> 3);
            byte B = (byte)((color & 0x001F) << 3);
            // Pure black becomes 0, fully transparent; every other color gets alpha 0xFF.
            if (R == 0 && G == 0 && B == 0)
            {
                return 0;
            }
            else
            {
                return (int)(R << 16 | G << 8 | B | 0xFF000000);
            }
        }


        public override int getImageCount()
        {
            return imageCount;
        }
        private ImageInfo[] getImageInfos()
        {
            return imageInfos;
        }
        public override ImageInfo getImageInfo(int index)
        {
            if (!loaded) return null;
            if (index < 0) return null;
            if (index >= imageCount) return null;
            // Can be null for an in-range index whose entry was skipped while loading.
            return imageInfos[index];
        }
        public override bool isLoaded()
        {
            return loaded;
        }
    }
}
