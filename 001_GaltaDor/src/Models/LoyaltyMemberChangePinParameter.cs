/*
 * Request to change a member's PIN, with current, new and confirmation PIN fields and a one-time
 * code for recovery mode.
 */
using System;

namespace GaltaDor.Models
{
    public class LoyaltyMemberChangePinParameter
    {
        public Guid? LoyaltyMemberGUID { get; set; }
        public int LoyaltyMemberID { get; set; }
        public string CurrentPinEnc { get; set; }
        public string NewPinEnc { get; set; }
        public string ConfirmPinEnc { get; set; }
        public bool IsRecoveryMode { get; set; }
        public string OTP { get; set; }
    }
}
