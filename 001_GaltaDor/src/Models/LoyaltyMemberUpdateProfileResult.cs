/*
 * Result of a profile update, with duplicate email and mobile flags and the updated member.
 */
namespace GaltaDor.Models
{
    public class LoyaltyMemberUpdateProfileResult
    {
        public bool IsSuccess { get; set; }
        public bool IsEmailDuplicate { get; set; }
        public bool IsMobileDuplicate { get; set; }
        public LoyaltyMember LoyaltyMember { get; set; }
    }
}
