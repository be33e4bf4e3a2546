/*
 * Produces a random lowercase hexadecimal identifier from bytes filled by the platform's
 * cryptographic random generator.
 */
using System.Text;

namespace JalteTo.Mobile.Core.Helpers
{
    public static class RandomNumberGenerator
    {
        public static string CreateUniqueId(int length = 64)
        {
            var bytes = new byte[length];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return ByteArrayToString(bytes);
        }

        private static string ByteArrayToString(byte[] array)
        {
            StringBuilder hex = new StringBuilder(array.Length * 2);

            foreach (byte b in array)
            {
                // The x2 format pads each byte to two digits, so the default 64 bytes give a
                // 128-character string.
                hex.AppendFormat("{0:x2}", b);
            }

            return hex.ToString();
        }
    }
}
