// Stand-in for the NuGet package ZXing.Net.Mobile.Forms: what the platform renderer does with the encoded
// barcode, turning ZXing.Net's BitMatrix into an image; here a minimal 8-bit greyscale PNG.
using System.IO;
using System.IO.Compression;
using System.Text;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    internal static class PngWriter
    {
        #region Fields

        private static readonly uint[] _crcTable = CreateCrcTable();

        #endregion

        #region Methods

        /// <summary>PNG of the matrix: set bits black, others white.</summary>
        public static byte[] Write(BitMatrix matrix)
        {
            int width = matrix.Width;
            int height = matrix.Height;

            // Raw scan lines, each led by filter type 0 (none).
            byte[] raw = new byte[(width + 1) * height];
            for (int y = 0; y < height; y++)
            {
                int row = y * (width + 1);
                raw[row] = 0;
                for (int x = 0; x < width; x++)
                    raw[row + 1 + x] = matrix[x, y] ? (byte)0 : (byte)255;
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

                byte[] header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;   // bit depth
                header[9] = 0;   // colour type: greyscale
                header[10] = 0;  // compression: deflate
                header[11] = 0;  // filter method
                header[12] = 0;  // no interlace
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", ZlibCompress(raw));
                WriteChunk(png, "IEND", new byte[0]);

                return png.ToArray();
            }
        }

        private static byte[] ZlibCompress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78); // deflate, 32K window
                output.WriteByte(0x9C); // default level; header check bits make 0x789C a multiple of 31
                using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                {
                    deflate.Write(data, 0, data.Length);
                }

                uint a = 1, b = 0;
                foreach (byte value in data)
                {
                    a = (a + value) % 65521;
                    b = (b + a) % 65521;
                }
                byte[] adler = new byte[4];
                WriteBigEndian(adler, 0, (b << 16) | a);
                output.Write(adler, 0, 4);

                return output.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);

            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            stream.Write(typeAndData, 0, typeAndData.Length);

            uint crc = 0xFFFFFFFF;
            foreach (byte value in typeAndData)
                crc = _crcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFF);
            stream.Write(crcBytes, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint[] CreateCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        #endregion
    }
}
