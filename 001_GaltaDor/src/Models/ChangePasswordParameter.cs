/*
 * Carries a password change request for a loyalty member, with recovery by one-time code, and the
 * flags that report the outcome back in the same object.
 */
namespace GaltaDor.Models
{
    public class ChangePasswordParameter
    {

        public int LoyaltyMemberID { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public bool IsRecoveryMode { get; set; }
        public string OTP { get; set; }
        public bool IsOTPValid { get; set; }
        public bool IsCurrentPasswordValid { get; set; }
        public bool IsSuccessful { get; set; }
    }
}
