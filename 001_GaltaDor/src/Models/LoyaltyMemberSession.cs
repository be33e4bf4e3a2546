/*
 * Records one login session of a member, with its dates, status and login type, and can carry the
 * member profile that comes with it.
 */
using System;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Models.Base;

namespace GaltaDor.Models
{
    public class LoyaltyMemberSession
    {
        
        public Guid? LoyaltyMemberSessionGUID { get; set; }
        public int LoyaltyMemberID { get; set; }
        public string Identifier { get; set; }
        public string Password { get; set; }
        public DateTimeOffset? LoginDate { get; set; }
        public DateTimeOffset? LogoutDate { get; set; }
        public int StatusID { get; set; }
        public int SystemApplicationID { get; set; }
        public byte SystemLoginTypeID { get; set; }
        public string Remarks { get; set; }
        public LoyaltyMember LoyaltyMember { get; set; }

        /// <summary>
        /// Each new session is stamped with the application ID from Definitions; a failure is
        /// logged and rethrown, so no half-built session is returned.
        /// </summary>
        public LoyaltyMemberSession()
        {
            try
            {
                SystemApplicationID = Definitions.SystemApplicationID; //Tribe Consumer.
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
    }
}
