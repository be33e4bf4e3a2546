#region using

using System;
using System.IO;
using System.Text;

#endregion

namespace JalteTo.Mobile.Core.Helpers
{
    /// <summary>
    /// Reversible keyed encryption (AES-256-CBC, key = SHA-256 of the key text) whose output is base64
    /// text, fit for a QR code. The IV is taken from an HMAC of the plain text, so the same text and
    /// key always give the same code. Uses only the base class library.
    /// </summary>
    public static class Encryption_V2
    {
        #region Methods

        public static string Encrypt(string plain, string key)
        {
            var plainBytes = Encoding.UTF8.GetBytes(plain);
            var keyBytes = DeriveKey(key);

            byte[] iv = new byte[16];
            using (var hmac = new System.Security.Cryptography.HMACSHA256(keyBytes))
            {
                Array.Copy(hmac.ComputeHash(plainBytes), iv, iv.Length);
            }

            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var encryptor = aes.CreateEncryptor(keyBytes, iv))
            using (var output = new MemoryStream())
            {
                output.Write(iv, 0, iv.Length);

                using (var cryptoStream = new System.Security.Cryptography.CryptoStream(output, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string encrypted, string key)
        {
            var data = Convert.FromBase64String(encrypted);
            var iv = new byte[16];
            Array.Copy(data, iv, iv.Length);

            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var decryptor = aes.CreateDecryptor(DeriveKey(key), iv))
            {
                var plainBytes = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        private static byte[] DeriveKey(string key)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }

        #endregion
    }
}
