/*
 * Holds a notification sent to a member, with its read state. Also declares a parameter type with
 * paging values, a read time and notification IDs.
 */
using System;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Models.Base;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GaltaDor.Models
{
    public class MobileNotification : BaseModel
    {
        bool _isRead;
        DateTimeOffset? _dateRead;

        public int MobileNotificationID { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public int SenderUserID { get; set; }
        public string Sender_FullName { get; set; }
        public DateTimeOffset NotificationDateTime { get; set; }
        public int MobileNotificationDetailID { get; set; }
        public Guid? MobileNotificationDetailGUID { get; set; }
        /// <summary>
        /// The read flag and read time raise change notices when they change, so a bound list item
        /// can restyle itself.
        /// </summary>
        public bool IsRead { get => _isRead; set { _isRead = value; OnPropertyChanged(nameof(IsRead)); } }
        public DateTimeOffset? DateRead { get => _dateRead; set { _dateRead = value; OnPropertyChanged(nameof(DateRead)); } }
        public int? SystemTransactionTypeID { get; set; }
        public int? ItemID { get; set; }

        /// <summary>
        /// HasAction is always false and the button text is always empty, so no notification offers
        /// an action.
        /// </summary>
        public bool HasAction => false;

        public string ActionButtonText
        {
            get
            {
                return "";
            }
        }
    }
    /// <summary>
    /// Request values for notification calls: Skip and Take page the list, and ReadAt and the two
    /// IDs give the read time and the notification.
    /// </summary>
    public class MobileNotification_Parameter
    {
        public int LoyaltyMemberID { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public DateTimeOffset? ReadAt { get; set; }
        public int MobileNotificationDetailID { get; set; }
        public int MobileNotificationID { get; set; }
    }
}
