/*
 * Groups the app's numeric code sets as enums nested in one static class, so callers name them as
 * Enumerations.X or reach them through a static using. The values are set explicitly, and most
 * start at 1. VcardLink casts its stored integer to SystemLinkType, and Vcard picks its QR content
 * by VcardQrCodeType.
 */
namespace GaltaDor
{
    public static class Enumerations
    {
        public enum ApiSortOrder
        {
            ASC = 0,
            DESC = 1,
        }

        public enum ScanTransactionType
        {
            LoyaltyReward = 1,
            LoyaltyRedeem = 2
        }

        public enum SystemGender
        {
            Male = 1,
            Female = 2,
            Other = 3
        }

        public enum SystemLinkType
        {
            Website = 1,
            YouTube = 2,
            LinkedIn = 3,
            Facebook = 4,
            Instagram = 5,
            Twitter = 6,
            TikTok = 7
        }

        public enum SystemLoginType
        {
            Email = 1, 
            Mobile = 2,
            Facebook = 3, 
            Google = 4, 
            Apple = 5
        }

        public enum SystemReasonType
        {
            AccountRemovalRequest = 1
        }

        public enum LoyaltyMemberSessionStatus
        {
            Active = 1,
            Inactive = 2
        }

        /// <summary>
        /// AwaitingOTP is not a separate code: it equals Approved, value 14, so a status of 14
        /// matches both names in any comparison.
        /// </summary>
        public enum SystemStatus
        {
            Approved = 14,
            RequireApproval = 17,
            /// <summary>
            /// An approved member whose PIN recovery goes through an OTP: CheckEmail reports no
            /// other status between ForgotPin's e-mail check and its save.
            /// </summary>
            AwaitingOTP = Approved,
        }

        public enum SystemTransactionType
        {
            None = 0,

        }

        /// <summary>
        /// ContactCard is zero, so a Vcard whose selection was never set returns its VcardData as
        /// QR content.
        /// </summary>
        public enum VcardQrCodeType
        {
            ContactCard = 0,
            PublicUrl = 1
        }


    }
}
