#region using

using System.Text;

#endregion

namespace JalteTo.Mobile.Core.Helpers
{
    /// <summary>
    /// Keyed one-way hash of PINs and passwords. Uses only the base class library, so the servers can
    /// compile this file as it is.
    /// </summary>
    public static class Encryption
    {
        #region Methods

        /// <summary>
        /// HMAC-SHA256 of the UTF-8 value under the UTF-8 key, as lower-case hex; the same value and
        /// key always give the same hash.
        /// </summary>
        public static string GenerateHash(string value, string key)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(value));
                var hex = new StringBuilder(hash.Length * 2);

                foreach (byte b in hash)
                {
                    hex.AppendFormat("{0:x2}", b);
                }

                return hex.ToString();
            }
        }

        #endregion
    }
}
