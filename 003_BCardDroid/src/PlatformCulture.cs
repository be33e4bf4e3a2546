namespace BCard.Droid
{
    /// <summary>
    /// A platform culture string ("en-US" or Java's "en_US") split into its language and locale parts
    /// </summary>
    public class PlatformCulture
    {
        #region Fields
        readonly string _platformString;
        #endregion

        #region Properties
        public string LanguageCode { get; private set; }

        public string LocaleCode { get; private set; }
        #endregion

        public PlatformCulture(string platformCultureString)
        {
            _platformString = platformCultureString.Replace("_", "-");

            var parts = _platformString.Split('-');
            LanguageCode = parts[0];
            LocaleCode = parts.Length > 1 ? parts[1] : "";
        }

        #region Overrides
        public override string ToString()
        {
            return _platformString;
        }
        #endregion
    }
}
