using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface ILoyaltyMemberService
    {
        /// <summary>
        /// Authenticated enpoint
        /// </summary>
        Task<LoyaltyMember> GetProfileAsync();

        /// <summary>
        /// Get loyalty member by email. This is anonymous endpoint.
        /// </summary>
        Task<LoyaltyMember> GetByMailAsync(string email);

        /// <summary>
        /// Get general information whether an email address is already exists on consumer backoffice.
        /// Consumer can still register with duplicate email, this endpoint is just to give more information or guidance
        /// on whether an email address has been used before or not.
        /// This is anonymous endpoint.
        /// </summary>
        Task<LoyaltyMember> CheckEmailAsync(string email);

        Task<LoyaltyMemberUpdateProfileResult> UpdateProfileAsync(LoyaltyMember loyaltyMember);

        Task<LoyaltyMemberChangePasswordResult> ChangePasswordAsync(LoyaltyMemberChangePasswordParameter param);

        Task<LoyaltyMemberChangePinResult> ChangePinAsync(LoyaltyMemberChangePinParameter param);

        Task<List<LoyaltyTransactionHistory>> GetTransactionHistoryAsync(int skip, int take);

        Task<WalletBalance> GetWalletBalanceAsync();

        /// <summary>
        /// Request a new OTP pin, to be send via SMS or email.
        /// This endpoint is anonymous.
        /// </summary>
        Task<LoyaltyMemberChangePinResult> RequestNewOtpPinAsync(Guid loyaltyMemberGUID);
    }
}
