/*
 * Outcome of a PIN change, with separate flags for the current PIN, confirmation and one-time code
 * checks.
 */
namespace GaltaDor.Models
{
    public class LoyaltyMemberChangePinResult
    {

        public bool IsSuccessful { get; set; }
        public bool IsCurrentPinValid { get; set; }
        public bool IsConfirmPinValid { get; set; }
        public bool IsOTPValid { get; set; }
    }
}
