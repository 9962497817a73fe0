using System;

namespace WpfApp1
{
    /// <summary>
    /// One decoded image from a Wil or Wzl library: 3 bytes a pixel in B, G, R order, top row
    /// first.
    /// </summary>
    public class Texture
    {
        private readonly byte[] bgr;
        private readonly int width;
        private readonly int height;

        /// <summary>
        /// Every caller passes false for flag, and nothing reads it.
        /// </summary>
        public Texture(byte[] bgr, int width, int height, bool flag)
        {
            this.bgr = bgr;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The pixels as a Format24bppRgb bitmap holds them: each row padded to a multiple of 4
        /// bytes, e.g. width 5 gives rows of 16 bytes.
        /// </summary>
        public byte[] getRGBs()
        {
            int stride = Util.widthBytes(24 * width);
            byte[] rgbs = new byte[stride * height];
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(bgr, y * width * 3, rgbs, y * stride, width * 3);
            return rgbs;
        }
    }
}
