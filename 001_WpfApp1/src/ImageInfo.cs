/*
 * Holds one image's header values: width, height, X/Y offsets, colour bit depth, data length and a
 * compression flag. The values sit behind getter/setter pairs. The 16-bit flag has no setter of
 * its own and is derived whenever the colour depth is set.
 */
namespace WpfApp1
{
    class ImageInfo
    {

        private bool bo16bit;
        /// <summary>
        /// Until setColorBit is called this stays 8 and getbo16bit stays false.
        /// </summary>
        private byte colorBit = 8;//默认8位，不代表实际像素位数
        private int width, height;
        private short offsetX, offsetY;
        /// <summary>
        /// A public field with no accessor pair, so callers read and write it directly; it starts
        /// as true.
        /// </summary>
        public bool wzlCompressed = true;
        private int length;

        public bool getbo16bit()
        {
            return bo16bit;
        }

        public byte getColorBit()
        {
            return colorBit;
        }

        public void setColorBit(byte colorBit)
        {
            // Keeps the flag in step with the depth: setColorBit(16) makes getbo16bit true, while
            // setColorBit(24) or setColorBit(8) makes it false.
            this.bo16bit = colorBit == 16;
            this.colorBit = colorBit;
        }

        public int getLength()
        {
            return length;
        }

        public void setLength(int length)
        {
            this.length = length;
        }

        public int getWidth()
        {
            return width;
        }

        public void setWidth(int width)
        {
            this.width = width;
        }

        public int getHeight()
        {
            return height;
        }

        public void setHeight(int height)
        {
            this.height = height;
        }

        public short getOffsetX()
        {
            return offsetX;
        }

        public void setOffsetX(short offX)
        {
            this.offsetX = offX;
        }

        public short getOffsetY()
        {
            return offsetY;
        }

        public void setOffsetY(short offY)
        {
            this.offsetY = offY;
        }
    }
}
