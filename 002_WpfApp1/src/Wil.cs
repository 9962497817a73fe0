/*
 * Reads an image library from a .wil file and, when present, its companion .wix index, and decodes
 * single images into three-byte-per-pixel textures. readWil runs once from the constructor. It
 * builds an offset table and a per-image ImageInfo array, either from the .wix offsets or by
 * walking the .wil images one after another. getTex and getImageInfo return null until that load
 * succeeds. The .wil stream stays open after loading because getTex seeks and reads from it on
 * each call.
 */
using System;
using System.Text;
using WpfApp1.tools;
using System.IO;
using System.Windows.Forms;

namespace WpfApp1
{
    class Wil : ImageLibrary
    {
        private String wilPath, wixPath;
        /// <summary>
        /// Set true only at the end of either readWil branch; all public accessors return null or
        /// stay empty while it is false.
        /// </summary>
        private Boolean loaded;
        private int imageCount;
        private ImageInfo imageInfo;
        private FileStream br_wil, br_wix;
        private int bitCount;
        private ImageInfo[] imageInfos;
        /// <summary>
        /// Start offset of each image's 8-byte header, with one extra entry holding the file
        /// length, so image i's bytes run up to offsetList[i + 1].
        /// </summary>
        private int[] offsetList;

        public Wil(string path)
        {
            Console.WriteLine(path);
            wilPath = path;
            // The index path is the .wil path with its extension changed, for example "x/a.wil"
            // becomes "x/a.wix".
            wixPath = Path.ChangeExtension(path, "wix");
            loaded = false; imageCount = 0; readWil();
        }

        public void readWil()
        {
            try
            {
                // An open failure shows a message and leaves loaded false, so the instance reports
                // zero images.
                br_wil = new FileStream(wilPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException e1)
            {
                MessageBox.Show(e1.Message, "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bool hasCreatFile = false;
            if (!File.Exists(wixPath))
            {
                hasCreatFile = true;
            }

            byte[] header = new byte[44];
            // The first 44 header bytes are read and discarded; the image count follows at offset
            // 44.
            br_wil.Read(header, 0, 44);
            Encoding.Default.GetString(header);
            imageCount = Util.readIntLE(br_wil);
            // A negative count, or a count larger than the file's byte length, is treated as
            // corrupt: the count is set to zero and the file is closed.
            if (imageCount < 0 || imageCount > br_wil.Length)
            {
                imageCount = 0;
                br_wil.Close();
                return;
            }
            offsetList = new int[imageCount + 1];
            offsetList[imageCount] = (int)br_wil.Length;
            bitCount = Util.colorCountToBitCount(Util.readIntLE(br_wil));

            if (bitCount == 8)
            {
                br_wil.Seek(4, SeekOrigin.Begin);
            }



            if (!hasCreatFile)
            {
                br_wix = new FileStream(wixPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                br_wix.Seek(44, SeekOrigin.Begin);
                int imageCount2 = Util.readIntLE(br_wix);
                // Reads only as many offsets as both counts allow; any entries the index doesn't
                // cover stay 0.
                for (int i = 0; i < imageCount2 && i < imageCount; i++)
                {
                    offsetList[i] = Util.readIntLE(br_wix);
                }
                br_wix.Close();

                imageInfos = new ImageInfo[imageCount];
                for (int i = 0; i < imageCount; i++)
                {
                    int offset = offsetList[i];
                    // An image is dropped when its header would run past the file, or when fewer
                    // than 2 data bytes lie between it and the next offset. For example, offsets
                    // 1000 and 1010 leave 1010 - 1000 - 8 = 2 bytes, just enough.
                    if (offset < 0 || offset + 9L > br_wil.Length || offsetList[i + 1] > br_wil.Length)
                    {
                        imageInfos[i] = null;
                    }
                    else if ((long)offsetList[i + 1] - offset - 8 < 2)
                    {
                        imageInfos[i] = null;
                    }
                    else
                    {
                        ImageInfo imageInfo2 = new ImageInfo();
                        imageInfo2.setColorBit((byte)bitCount);
                        br_wil.Seek(offset, SeekOrigin.Begin);
                        imageInfo2.setWidth((short)Util.readUnsignedShortLE(br_wil));
                        imageInfo2.setHeight((short)Util.readUnsignedShortLE(br_wil));
                        imageInfo2.setOffsetX(Util.readShortLE(br_wil));
                        imageInfo2.setOffsetY(Util.readShortLE(br_wil));
                        imageInfos[i] = imageInfo2;
                    }
                }

                loaded = true;
            }
            else
            {

                imageInfos = new ImageInfo[imageCount];
                // With no index, images are assumed to lie back to back from offset 1080, and each
                // offset is found by adding up the sizes of the images before it.
                int offset = 1080;
                for (int i = 0; i < imageCount; i++)
                {
                    offsetList[i] = offset;
                    if (offset < 0)
                    {
                        imageInfos[i] = null;
                        continue;
                    }
                    if (bitCount == 8)
                    {
                        if (offset + 9L > br_wil.Length)    // byte offsetX,offsetY,width,height
                        {
                            imageInfos[i] = null;
                            continue;
                        }
                    }
                    else if (offset + 12L > br_wil.Length)    // short(2) offsetX,offsetY,width,height
                    {
                        imageInfos[i] = null;
                        continue;
                    }


                    br_wil.Seek(offset, SeekOrigin.Begin);
                    short width = (short)Util.readUnsignedShortLE(br_wil);
                    short height = (short)Util.readUnsignedShortLE(br_wil);
                    // Moves past the 8-byte header (width, height, offsetX, offsetY, two bytes
                    // each); the stream still sits at offsetX for the reads below.
                    offset += 8;
                    // A 1x1 entry takes 1 data byte at 8 bits and 4 bytes otherwise; it is skipped
                    // with a null info, but its offset stays recorded.
                    if (width == 1 && height == 1)
                    {
                        if (bitCount == 8)
                        {
                            offset++;
                        }
                        else
                        {
                            offset += 4;
                        }
                        imageInfos[i] = null;
                        continue;
                    }
                    ImageInfo imageInfo2 = new ImageInfo();
                    imageInfo2.setColorBit((byte)bitCount);
                    imageInfo2.setWidth(width);
                    imageInfo2.setHeight(height);
                    imageInfo2.setOffsetX(Util.readShortLE(br_wil));
                    imageInfo2.setOffsetY(Util.readShortLE(br_wil));
                    imageInfos[i] = imageInfo2;
                    // Data size is Util.widthBytes of the row's bit length times the height; the
                    // next image starts right after it.
                    offset += Util.widthBytes(bitCount * width) * height;
                }

                loaded = true;
            }
        }

        /// <summary>
        /// Returns null for any index without a loaded, valid ImageInfo; otherwise it reads the
        /// image's raw bytes between its own offset and the next one.
        /// </summary>
        public override Texture getTex(int index)
        {
            if (!loaded)
                return null;
            if (index < 0)
                return null;
            if (index >= imageCount)
                return null;
            if (imageInfos[index] == null)
                return null;
            ImageInfo imageInfo2 = imageInfos[index];


            byte[] data = null;
            int[,] pallete = Util.getPalletes();
            if (data == null)
            {
                if (offsetList[index] < 0)
                    return null;
                // Data length excludes the 8-byte header: with offsets 2000 and 2108 it is 2108 -
                // 2000 - 8 = 100 bytes.
                long dataLength = (long)offsetList[index + 1] - offsetList[index] - 8;
                if (dataLength < 0 || offsetList[index] + 8L + dataLength > br_wil.Length)
                    return null;
                br_wil.Seek(offsetList[index] + 8L, SeekOrigin.Begin);
                int length = (int)dataLength;
                data = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    data[i] = (byte)br_wil.ReadByte();
                }
                // A single data byte becomes a 1x1 texture whose colour comes from the palette row
                // at that index.
                if (data.Length == 1)
                {
                    return new Texture(new byte[] { (byte)pallete[(data[0] & 0xff), 3], (byte)pallete[(data[0] & 0xff), 2], (byte)pallete[(data[0] & 0xff), 1] }, 1, 1, false);
                }
            }
            if (imageInfo2.getWidth() < 0 || imageInfo2.getHeight() < 0)
                return null;
            byte[] tex = new byte[imageInfo2.getWidth() * imageInfo2.getHeight() * 3];
            if (bitCount == 8)
            {
                int skip = 0;
                // Rows are filled from the last one up, so the first row stored in the file lands
                // at the bottom of tex. Each row begins with a Util.skipBytes advance.
                for (int h = imageInfo2.getHeight() - 1; h >= 0; h--)
                {
                    for (int w = 0; w < imageInfo2.getWidth(); w++)
                    {
                        if (w == 0)
                            skip += Util.skipBytes(8, imageInfo2.getWidth());
                        int temp = (w + h * imageInfo2.getWidth()) * 3;
                        int temp2 = skip++;
                        // Any read past the data ends the whole decode with null rather than a
                        // partial texture.
                        if (temp2 < 0 || temp2 >= data.Length)
                            return null;
                        tex[temp] = (byte)pallete[data[temp2] & 0xff, 3];
                        tex[temp + 1] = (byte)pallete[data[temp2] & 0xff, 2];
                        tex[temp + 2] = (byte)pallete[data[temp2] & 0xff, 1];
                    }
                }

            }
            else if (bitCount == 16)
            {
                byte[] data2 = data;
                int skip = 0;
                for (int y = imageInfo2.getHeight() - 1; y >= 0; y--)
                {
                    for (int x = 0; x < imageInfo2.getWidth(); x++)
                    {
                        if (x == 0)
                            skip += Util.skipBytes(16, imageInfo2.getWidth());
                        if (skip < 0 || skip + 1 >= data2.Length)
                            return null;
                        short pixel = Util.getShortByBytes(data2, skip);
                        // Splits a 5-6-5 pixel into bytes: 0xF800 gives r 0xF8, 0x07E0 gives g
                        // 0x07E0 >> 3 = 0xFC, and 0x001F gives b 0x1F << 3 = 0xF8.
                        byte r = (byte)((pixel & 0xF800) >> 8);
                        byte g = (byte)((pixel & 0x07E0) >> 3);
                        byte b = (byte)((pixel & 0x001F) << 3);
                        int temp = (x + y * imageInfo2.getWidth()) * 3;
                        tex[temp] = b;
                        tex[temp + 1] = g;
                        tex[temp + 2] = r;
                        skip += 2;
                    }
                }

            }
            // For a bitCount other than 8 or 16, tex is returned unfilled, so every pixel is zero.
            return new Texture(tex, imageInfo2.getWidth(), imageInfo2.getHeight(), false);
        }

        public override bool isLoaded()
        {
            return loaded;
        }

        public override int getImageCount()
        {
            return imageCount;
        }
        public int getBitCount()
        {
            return bitCount;
        }

        public ImageInfo[] getImageInfos()
        {
            return imageInfos;
        }
        /// <summary>
        /// Gives null before loading, out of range, or for entries readWil dropped as invalid or
        /// 1x1.
        /// </summary>
        public override ImageInfo getImageInfo(int index)
        {
            if (!loaded)
                return null;
            if (index < 0)
                return null;
            if (index >= imageCount)
                return null;
            return imageInfos[index];
        }

    }
}
