using System;
using System.Text;

namespace Xxtea
{
    /// <summary>
    /// XXTEA (Corrected Block TEA, Wheeler and Needham 1998) in the usual byte form: the data is
    /// read as little-endian 32-bit words with its byte length appended as one more word, the key
    /// is the UTF-8 bytes of the string zero-padded to 16 (only the first 16 count), and all words
    /// of the result are returned.
    /// </summary>
    public static class XXTEA
    {
        private const uint DELTA = 0x9E3779B9;

        public static byte[] Encrypt(byte[] data, string key)
        {
            byte[] k = new byte[16];
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            Array.Copy(keyBytes, k, Math.Min(16, keyBytes.Length));
            uint[] v = new uint[(data.Length + 3) / 4 + 1];
            Buffer.BlockCopy(data, 0, v, 0, data.Length);
            v[v.Length - 1] = (uint)data.Length;
            uint[] kw = new uint[4];
            Buffer.BlockCopy(k, 0, kw, 0, 16);
            Encrypt(v, kw);
            byte[] result = new byte[v.Length * 4];
            Buffer.BlockCopy(v, 0, result, 0, result.Length);
            return result;
        }

        internal static void Encrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            uint z = v[n], y, sum = 0;
            for (int q = 6 + 52 / (n + 1); q > 0; q--)
            {
                sum += DELTA;
                int e = (int)(sum >> 2 & 3);
                for (int p = 0; p <= n; p++)
                {
                    y = v[p == n ? 0 : p + 1];
                    z = v[p] += ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z));
                }
            }
        }
    }
}
