/*
 * Analytics event names for registration, login and logout, each value spelled exactly as its
 * constant. The number in a name orders the steps of a flow: a request, then completion or
 * failure. Sign-up goes on through preference, allergen, finalizing and finalized steps.
 */
namespace JalteTo.Mobile.Core
{
    public static class CoreAnalyticsEventNames
    {
        #region Registration

        public const string SignUp_1_Request = "SignUp_1_Request";
        public const string SignUp_2_Completed = "SignUp_2_Completed";
        public const string SignUp_3_Failed = "SignUp_3_Failed";
        public const string SignUp_4_Preferences = "SignUp_4_Preferences";
        public const string SignUp_5_Allergens = "SignUp_5_Allergens";
        public const string SignUp_6_Finalizing = "SignUp_6_Finalizing";
        public const string SignUp_7_Finalized = "SignUp_7_Finalized";

        #endregion

        #region Login

        public const string Login_1_Request = "Login_1_Request";
        public const string Login_2_Completed = "Login_2_Completed";
        public const string Login_3_Failed = "Login_3_Failed";

        #endregion

        #region Logout

        public const string Logout_1_Request = "Logout_1_Request";
        public const string Logout_2_Completed = "Logout_2_Completed";
        public const string Logout_3_Failed = "Logout_3_Failed";

        #endregion
    }
}
