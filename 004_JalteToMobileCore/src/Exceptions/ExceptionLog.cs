/*
 * A record of a caught exception, with its message, stack trace and type, plus flags that track
 * whether it has been synced yet. The constructor stamps each new instance with the mobile
 * field-services application ID. It also sets the user ID, read from Application.Current cast to
 * BaseApp. Callers fill in the remaining fields.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Helpers;
using System;
using JalteTo.Mobile.Core.Models.Base;
using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Exceptions
{
    public class ExceptionLog: BaseModel
    {
        public int DeviceRegistrationID { get; set; }
        public int UserID { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string ExtraInfo { get; set; }
        public DateTimeOffset LogDate { get; set; }
        public bool IsSynced { get; set; }
        public DateTime? SyncedDate { get; set; }
        public string ExceptionType { get; set; }
        public int SystemApplicationID { get; set; }

        public ExceptionLog()
        {
            SystemApplicationID = (int)CoreEnumerations.SystemApplication.Mobile_FieldServices;
            UserID = (Application.Current as BaseApp).UserID;
        }
    
    }
}
