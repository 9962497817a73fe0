/*
 * Loads a packed image archive by opening the data file, reading a 44-byte header, an image count
 * and a colour field, then building a table of per-image start offsets. The offsets come from a
 * companion file with the same name and a .wix extension when one exists, and otherwise from
 * walking the image headers one after another. Width, height and draw offsets go into imageInfos,
 * and offsetList holds one extra end slot, so each image's byte span is the next offset minus its
 * own. getTex uses both arrays and the data stream, which stays open, to decode 8-bit palette or
 * 16-bit pixels into a BGR texture. The constructor loads immediately, and every accessor refuses
 * indexes until loaded is true.
 */
using System;
using System.Text;

namespace WpfApp1
{
    class Wil : WpfApp1.tools.ImageLibrary
    {
        // 文件路径
        private string wilPath;
        private string wixPath;
        // 状态信息
        private bool loaded;
        /// <summary>
        /// Stays zero when the file can't be opened or the count is rejected, so the bounds checks
        /// in getTex and getImageInfo then reject every index.
        /// </summary>
        private int imageCount;
        private ImageInfo imageInfo;// 当前选中的图像信息
        // 文件流
        private System.IO.FileStream br_wil;
        private System.IO.FileStream br_wix;
        // 色彩深度
        private int bitCount;
        // 包内的图片信息
        private ImageInfo[] imageInfos;
        // 图片位移列表
        private int[] offsetList;
        // 构造器
        public Wil(string path)
        {
            System.Console.WriteLine(path);
            this.wilPath = path;
            // The index path only swaps the extension, e.g. "Data/Hum.wil" becomes "Data/Hum.wix".
            wixPath = System.IO.Path.ChangeExtension(path, ".wix");
            loaded = false;
            imageCount = 0;
            // Loading runs inside the constructor, so an open failure shows a message box and
            // leaves the object constructed but with loaded still false.
            readWil();
        }

        public void readWil()
        {
            try
            {
                // On IOException the method returns early, and imageCount, offsetList and
                // imageInfos stay unset.
                br_wil = new System.IO.FileStream(wilPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
            catch (System.IO.IOException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "错误提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            bool hasWixFile = false;

            //检查是否存在索引文件
            if (System.IO.File.Exists(wixPath))
            {
                hasWixFile = true;
            }
            //读取文件头
            byte[] sign = new byte[44];
            br_wil.Read(sign, 0, 44);
            string head = Encoding.Default.GetString(sign);
            //读取包内图片数
            imageCount = Util.readIntLE(br_wil);
            // A count below zero or above the file's byte length can't be valid, so the stream is
            // closed and loading stops with loaded false.
            if (imageCount < 0 || imageCount > br_wil.Length)
            {
                imageCount = 0;
                br_wil.Close();
                return;
            }
            // One slot longer than the count, with the file length as an end marker; with 3 images
            // the array has 4 slots and slot 3 holds the file length.
            offsetList = new int[imageCount + 1];
            offsetList[imageCount] = (int)br_wil.Length;
            //读取色深(颜色位数)
            bitCount = Util.colorCountToBitCount(Util.readIntLE(br_wil));
            //8位则跳过调色板
            if (bitCount == 8)
            {
                br_wil.Seek(4, System.IO.SeekOrigin.Begin);
            }
            //有索引文件
            if (hasWixFile)
            {
                br_wix = new System.IO.FileStream(wixPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                // Skips the index file's 44-byte header, then reads an entry count followed by
                // that many offsets; the loop is also capped by the array length, and slots it
                // doesn't reach keep zero.
                br_wix.Seek(44, System.IO.SeekOrigin.Begin);
                int index = Util.readIntLE(br_wix);
                for (int i = 0; i < index && i < offsetList.Length; i++)
                {
                    offsetList[i] = Util.readIntLE(br_wix);
                }
                br_wix.Close();
            }
            //无索引文件
            else
            {
                // With no index file, offsets are rebuilt by walking the image headers
                // sequentially from the fixed start 1080.
                imageInfos = new ImageInfo[imageCount];
                int position = 1080;
                if (bitCount == 8)
                {
                    for (int i = 0; i < imageCount; i++)
                    {
                        // The offset is recorded before validation, so even a rejected entry has a
                        // slot value.
                        offsetList[i] = position;
                        //判断信息头是否有效
                        if (position < 0 || position + 9 > (int)br_wil.Length)
                        {
                            imageInfos[i] = null;
                            continue;
                        }
                        //读取信息头 - 宽高 偏移
                        br_wil.Seek(position, System.IO.SeekOrigin.Begin);
                        short width = (short)Util.readUnsignedShortLE(br_wil);
                        short height = (short)Util.readUnsignedShortLE(br_wil);
                        // Moves past the 8-byte header; the next position then depends on whether
                        // this is a 1x1 placeholder or a real image whose pixel bytes are skipped.
                        position += 8;
                        if (width == 1 && height == 1)
                        {
                            //是空图片
                            position++;
                            imageInfos[i] = null;
                        }
                        else
                        {
                            ImageInfo imageInfo = new ImageInfo();
                            imageInfo.setColorBit((byte)bitCount); //色深
                            imageInfo.setWidth(width);//65535最大值不符合实际图片可能出现的大小
                            imageInfo.setHeight(height);
                            // The stream already sits just after width and height, so the draw
                            // offsets are read straight on from there.
                            imageInfo.setOffsetX(Util.readShortLE(br_wil));
                            imageInfo.setOffsetY(Util.readShortLE(br_wil));
                            imageInfos[i] = imageInfo;
                            position += Util.widthBytes(bitCount * width) * height;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < imageCount; i++)
                    {
                        offsetList[i] = position;
                        //判断信息头
                        if (position < 0 || position + 12 > (int)br_wil.Length)
                        {
                            imageInfos[i] = null;
                            continue;
                        }
                        //读取信息头 - 结尾的4字节不明作用
                        br_wil.Seek(position, System.IO.SeekOrigin.Begin);
                        short width = (short)Util.readUnsignedShortLE(br_wil);
                        short height = (short)Util.readUnsignedShortLE(br_wil);
                        position += 8;
                        //空图片
                        if (width == 1 && height == 1)
                        {
                            position += 4;
                            imageInfos[i] = null;
                        }
                        else
                        {
                            ImageInfo imageInfo = new ImageInfo();
                            imageInfo.setColorBit((byte)bitCount);
                            imageInfo.setWidth(width);
                            imageInfo.setHeight(height);
                            imageInfo.setOffsetX(Util.readShortLE(br_wil));
                            imageInfo.setOffsetY(Util.readShortLE(br_wil));

                            imageInfos[i] = imageInfo;

                            position += Util.widthBytes(bitCount * width) * height;
                        }
                    }
                }
                // Returns here because imageInfos is already filled, which skips the index-based
                // validation loop below.
                loaded = true;
                return;
            }

            imageInfos = new ImageInfo[imageCount];
            for (int index = 0; index < imageCount; index++)
            {
                int offset = offsetList[index];
                //检查信息头
                if (offset < 0 || (long)offset + 9 > br_wil.Length)
                {//图片超出文件长度
                    imageInfos[index] = null;
                }
                else if ((long)offsetList[index + 1] - offset - 8 < 2)
                {//图片长度不包括信息头小于2
                    imageInfos[index] = null;
                }
                else
                {
                    ImageInfo imageInfo = new ImageInfo();
                    imageInfo.setColorBit((byte)bitCount);
                    br_wil.Seek(offset, System.IO.SeekOrigin.Begin);
                    imageInfo.setWidth((short)Util.readUnsignedShortLE(br_wil));
                    imageInfo.setHeight((short)Util.readUnsignedShortLE(br_wil));
                    imageInfo.setOffsetX((short)Util.readShortLE(br_wil));
                    imageInfo.setOffsetY((short)Util.readShortLE(br_wil));
                    imageInfos[index] = imageInfo;
                }
            }
            loaded = true;
        }



        // 读取图像数据
        public override Texture getTex(int index)
        {
            // The same guards as getImageInfo; null is returned for an unloaded library, an index
            // out of range or a placeholder entry.
            if (loaded == false) return null;
            if (index < 0) return null;
            if (index >= imageCount) return null;
            if (imageInfos[index] == null) return null; //索引并非合法图片
            ImageInfo imageInfo = imageInfos[index];
            byte[] buffer = null;
            int[,] pallete = Util.getPalletes();
                //读图像数据
                long start = offsetList[index];
                // Pixel bytes run from 8 bytes past start to the next offset or the file end,
                // whichever is nearer; start 2000, next 2500 and a 10000-byte file give 492 bytes.
                long length = Math.Min((long)offsetList[index + 1] - start, br_wil.Length - start) - 8;
                if (start < 0 || length < 1) return null;
                br_wil.Seek(start + 8, System.IO.SeekOrigin.Begin);
                buffer = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    buffer[i] = (byte)br_wil.ReadByte();
                }
                // A single pixel byte is treated as a 1x1 image whose colour is that palette
                // entry, written as palette columns 3, 2 and 1 in BGR order.
                if (buffer.Length == 1)
                {//空图片
                    return new Texture(new byte[] { // bgr
                                                  (byte)pallete[(buffer[0]&0xFF), 3],
                                                   (byte)pallete[(buffer[0]&0xFF), 2],
                                                   (byte)pallete[(buffer[0]&0xFF), 1] }, 1, 1, false);
                }
            int width = imageInfo.getWidth();
            int height = imageInfo.getHeight();
            // Checks that the buffer holds at least width*height*bytesPerPixel bytes; a 16-bit
            // 10x4 image needs 80.
            int bytesPerPixel = bitCount == 16 ? 2 : 1;
            if (width <= 0 || height <= 0 || (long)width * height * bytesPerPixel > buffer.Length) return null;
            // The output is 3 bytes per pixel, zero-filled, so any pixel that is skipped stays
            // black.
            byte[] imageData = new byte[width * height * 3];

            if (bitCount == 8)
            {
                int k = 0;
                // Source rows are stored bottom-up, so the first bytes fill row height-1, and
                // padding from skipBytes is added before each row's first pixel.
                for (int j = height - 1; j >= 0; j--)
                {
                    for (int i = 0; i < width; i++)
                    {
                        if (i == 0)
                        {
                            // 跳过空白的位
                            k += Util.skipBytes(8, width);
                        }
                        int pos = (i + j * width) * 3;
                        int buffer_pos = k++;
                        // Out-of-range reads are skipped, but k has already advanced, so the
                        // pixels that follow stay aligned.
                        if (buffer_pos < 0 || buffer_pos >= buffer.Length) continue;
                        imageData[pos] = (byte)pallete[(buffer[buffer_pos]&0xFF), 3];
                        imageData[pos + 1] = (byte)pallete[(buffer[buffer_pos]&0xFF), 2];
                        imageData[pos + 2] = (byte)pallete[(buffer[buffer_pos]&0xFF), 1];
                    }
                }
            }
            else if (bitCount == 16)
            {
                byte[] temp = buffer;
                int s = 0;
                for (int j = height - 1; j >= 0; --j)
                {
                    for (int i = 0; i < width; ++i)
                    {
                        if (i == 0)
                        {
                            // 跳过空白的位
                            s += Util.skipBytes(16, width);
                        }
                        if (s >= 0 && s + 1 < temp.Length)
                        {
                            var pixel = Util.getShortByBytes(temp, s);
                            // Expands 5-6-5 bits into the top bits of each byte; 0xFFFF gives red
                            // 0xF8, green 0xFC and blue 0xF8.
                            byte red = (byte)((pixel & 0xF800) >> 8);
                            byte green = (byte)((pixel & 0x07E0) >> 3);
                            byte blue = (byte)((pixel & 0x001F) << 3);
                            int pos = (i + j * width) * 3;
                            imageData[pos + 0] = blue;
                            imageData[pos + 1] = green;
                            imageData[pos + 2] = red;
                        }
                        // Advances even when a pixel was skipped, which keeps later pixels aligned
                        // with the source.
                        s += 2;
                    }
                }
            }
            // For any depth other than 8 or 16, the texture is returned at full size with all
            // pixels zero.
            return new Texture(imageData, width, height, false);
        }
        // tools.ImageLibrary 实现
        // 文件载入状态
        public override bool isLoaded()
        {
            return loaded;
        }

        public override int getImageCount()
        {
            return imageCount;
        }
        public int getBitCount() { return bitCount; }
        /// <summary>
        /// Returns the array itself rather than a copy, so a caller that changes it changes what
        /// getTex and getImageInfo see.
        /// </summary>
        public ImageInfo[] getImageInfos() { return imageInfos; }
        public override ImageInfo getImageInfo(int index)
        {
            if (loaded == false) return null;
            if (index < 0) return null;
            if (index >= imageCount) return null;
            return imageInfos[index];
        }
    }
}
