/*
 * Builds an account-removal request for the signed-in loyalty member. The constructor takes the
 * member ID from the app settings and sets CreatedBy to 0, and the caller fills ReasonID and
 * Content.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Models.Base;
using System;

namespace GaltaDor.Models
{
	public class AccountRemovalRequest : BaseModel
	{
        public int LoyaltyMemberID { get; set; }
        public int? ReasonID { get; set; }
        public string Content { get; set; }

        public int CreatedBy { get; set; }

        public AccountRemovalRequest()
        {
            try
            {
                LoyaltyMemberID = App.SettingsService.LoyaltyMemberID;

                CreatedBy = 0;
            }
            catch (Exception ex)
            {
                // If reading the settings fails, the error is logged and rethrown, so construction
                // fails and no request without a member ID is produced.
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
