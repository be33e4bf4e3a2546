/*
 * Result of a sign-up, with the new member's ID and GUID and flags for a duplicate email or
 * mobile.
 */
using System;

namespace GaltaDor.Models
{
    public class LoyaltyMemberSignupResult
    {
        public Guid GUID { get; set; }
        public bool IsValid { get; set; }
        public bool IsEmailDuplicate { get; set; }
        public bool IsMobileDuplicate { get; set; }
        public int LoyaltyMemberID { get; set; }
    }
}
