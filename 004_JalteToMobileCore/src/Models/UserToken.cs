using System;

namespace JalteTo.Mobile.Core.Models
{
    /// <summary>
    /// The tokens the identity service gives, as the settings keep them.
    /// </summary>
    public class UserToken
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime? TokenExpiryDateTime { get; set; }

        public string AuthIdToken { get; set; }
    }
}
