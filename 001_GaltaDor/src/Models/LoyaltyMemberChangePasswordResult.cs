/*
 * Outcome of a password change, with flags telling which check failed.
 */
namespace GaltaDor.Models
{
    public class LoyaltyMemberChangePasswordResult
    {

        public bool IsSuccessful { get; set; }
        public bool IsCurrentPasswordValid { get; set; }
        public bool IsOTPValid { get; set; }
    }
}
