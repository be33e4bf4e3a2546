/*
 * Holds a loyalty member's profile as exchanged in JSON. Its display texts for name, initials,
 * birth date and notification choices are computed and left out of serialization. Setters of shown
 * fields raise change notices, and those that feed a display text raise that text's notice too.
 * Clone gives a shallow copy.
 */
using System;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GaltaDor.Models
{
    public class LoyaltyMember : BaseModel
    {
        string _nickName;
        DateTime? _dateOfBirth;
        string _imageURL;
        bool _isAgreeNotifications;
        bool _receiveNotification;
        bool _receivePushNotification;
        string _countryDescription;
        string _cityLocation;

        public int LoyaltyMemberID { get; set; }
        public string Identifier { get; set; }
        public string Password { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        [JsonIgnore]
        public string FullName => Functions.Concat(" ", FirstName, LastName);
        /// <summary>
        /// Takes the first letter of each name that is present: "Ann" and "Lee" give "AL", a null
        /// first name gives "L", and no names give an empty string.
        /// </summary>
        [JsonIgnore]
        public string Initials
        {
            get
            {
                string s = "";
                if (FirstName?.Length > 0) s += (FirstName[0]);
                if (LastName?.Length > 0) s += LastName[0];
                return s;
            }
        }
        public string NationalIDNumber { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public int? CityLocationID { get; set; }
        public string CityLocation { get => _cityLocation; set { _cityLocation = value; OnPropertyChanged(nameof(CityLocation)); } }
        public int CountryID { get; set; }
        public string CountryDescription { get => _countryDescription; set { _countryDescription = value; OnPropertyChanged(nameof(CountryDescription)); } }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public bool IsGeneric { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public string PIN { get; set; }
        public string Nickname { get => _nickName; set { _nickName = value; OnPropertyChanged(nameof(Nickname)); } }
        public DateTime? DateOfBirth
        {
            get => _dateOfBirth; set { _dateOfBirth = value; OnPropertyChanged(nameof(DateOfBirth)); OnPropertyChanged(nameof(DisplayDateOfBirth)); }
        }
        /// <summary>
        /// A date in 1753, the SqlDateTime minimum year, shows day and month only: 5 March 1753
        /// gives "05 Mar" and 5 March 1990 gives "05 Mar 1990", with month names from the current
        /// culture. No date gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string DisplayDateOfBirth => DateOfBirth != null ? DateOfBirth.Value.Year == System.Data.SqlTypes.SqlDateTime.MinValue.Value.Year ? DateOfBirth.Value.ToString("dd MMM") : DateOfBirth.Value.ToString("dd MMM yyyy") : "";
        public string ImageURL { get => _imageURL; set { _imageURL = value; OnPropertyChanged(nameof(ImageURL)); } }
        public bool ReceiveNotification
        {
            get => _receiveNotification;
            set
            {
                _receiveNotification = value;
                OnPropertyChanged(nameof(ReceiveNotification));
                // The display text depends on this flag, so its notice is raised as well.
                OnPropertyChanged(nameof(DisplayIsAgreeNotifications));
            }
        }
        public bool ReceivePushNotification
        {
            get => _receivePushNotification;
            set
            {
                _receivePushNotification = value;
                OnPropertyChanged(nameof(ReceivePushNotification));
                OnPropertyChanged(nameof(DisplayIsAgreePushNotifications));
            }
        }
        public int NotificationTypeID { get; set; }
        public string OTP_PIN { get; set; }
        public DateTimeOffset? OTP_PIN_ValidUntil { get; set; }
        public bool ChangePINRequired { get; set; }
        public int SystemStatusID {get;set;}

        /// <summary>
        /// Translated yes or no chosen by ReceiveNotification; the push version below works the
        /// same way.
        /// </summary>
        [JsonIgnore]
        public string DisplayIsAgreeNotifications
        {
            get
            {
                if (ReceiveNotification)
                    return Translator.Translate("Yes");
                return Translator.Translate("No");
            }
        }

        [JsonIgnore]
        public string DisplayIsAgreePushNotifications
        {
            get
            {
                if (ReceivePushNotification)
                    return Translator.Translate("Yes");
                return Translator.Translate("No");
            }
        }

        public LoyaltyMember() { }

        /// <summary>
        /// MemberwiseClone copies each field value, so reference-type fields are shared with the
        /// original; any failure is logged and rethrown.
        /// </summary>
        public LoyaltyMember Clone()
        {
            try
            {
                return (LoyaltyMember)MemberwiseClone();
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
    }
}
