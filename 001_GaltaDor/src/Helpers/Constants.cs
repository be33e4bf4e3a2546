namespace GaltaDor.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// The value is the AppResources key that Translate looks up.
        /// </summary>
        public const string MSG_AccountRemovalRequestCompleted = "MSG_AccountRemovalRequestCompleted";
    }
}
