/*
 * Collects a new member's sign-up fields and the UI state around them. Choosing a country or city
 * fills the matching ID. Typing a city name that differs from the chosen city drops that choice,
 * so the ID never names a different city than the text. CanCreateAccount follows two agreement
 * flags, and SetNicPicture keeps the media and its flag in step.
 */
using System;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Models.Base;
using Newtonsoft.Json;
using GaltaDor.Models;
using Xamarin.Forms;

namespace GaltaDor.Models
{
    public class LoyaltyMemberSignup : BaseModel
    {
        bool _hasNicPicture;
        byte[] _nicPictureBytes;
        DateTime? _dateOfBirth;
        Country _selectedCountry;
        CityLocation _selectedCityLocation;
        string _cityLocation;
        bool _isAgree_PrivacyPolicyTermsAndConditions;
        bool _isAgree_PersonnalInformation;
        bool _isAgree_Notifications;
        Media _nicMediaFile;

        public string Email { get; set; }
        public string PasswordEnc { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public short? TitleID { get; set; }
        public string Address { get; set; }
        public int? CityLocationID { get; set; }
        /// <summary>
        /// Clears the backing field, not SelectedCityLocation, so this setter is not re-entered. If
        /// "A" was chosen and the user types "Ab", both the selection and CityLocationID become
        /// null.
        /// </summary>
        public string CityLocation { get => _cityLocation; set { _cityLocation = value; OnPropertyChanged(nameof(CityLocation)); if (SelectedCityLocation != null && SelectedCityLocation.Description != value) { _selectedCityLocation = null; CityLocationID = null; } } }
        public int? CountryID { get; set; }
        public string Mobile { get; set; }
        public string NationalIDNumber { get; set; }
        public string PostalCode { get; set; }
        public string PIN { get; set; }
        public DateTime? DateOfBirth
        {
            get => _dateOfBirth; set { _dateOfBirth = value; OnPropertyChanged(nameof(DateOfBirth)); OnPropertyChanged(nameof(DisplayDateOfBirth)); }
        }
        /// <summary>
        /// Same rule as the member profile: a date in 1753, the SqlDateTime minimum year, shows day
        /// and month only.
        /// </summary>
        [JsonIgnore]
        public string DisplayDateOfBirth => DateOfBirth != null ? DateOfBirth.Value.Year == System.Data.SqlTypes.SqlDateTime.MinValue.Value.Year ? DateOfBirth.Value.ToString("dd MMM") : DateOfBirth.Value.ToString("dd MMM yyyy") : "";

        /// <summary>
        /// Both agreement setters raise CanCreateAccount because it reads them.
        /// </summary>
        public bool IsAgree_PrivacyPolicyTermsAndConditions { get => _isAgree_PrivacyPolicyTermsAndConditions; set { _isAgree_PrivacyPolicyTermsAndConditions = value; OnPropertyChanged(nameof(IsAgree_PrivacyPolicyTermsAndConditions)); OnPropertyChanged(nameof(CanCreateAccount)); } }
        public bool IsAgree_PersonnalInformation { get => _isAgree_PersonnalInformation; set { _isAgree_PersonnalInformation = value; OnPropertyChanged(nameof(IsAgree_PersonnalInformation)); OnPropertyChanged(nameof(CanCreateAccount)); } }
        public bool IsAgree_Notifications { get => _isAgree_Notifications; set { _isAgree_Notifications = value; OnPropertyChanged(nameof(IsAgree_Notifications)); } }

        /// <summary>
        /// True only when both the privacy and terms agreement and the personal information
        /// agreement are set; the notifications agreement plays no part.
        /// </summary>
        public bool CanCreateAccount => IsAgree_PrivacyPolicyTermsAndConditions && IsAgree_PersonnalInformation;

        public Media NicMediaFile { get => _nicMediaFile; set { _nicMediaFile = value; OnPropertyChanged(nameof(NicMediaFile)); } }
        [JsonIgnore]
        public bool HasNicPicture { get => _hasNicPicture; set { _hasNicPicture = value; OnPropertyChanged(nameof(HasNicPicture)); } }
        [JsonIgnore]
        public Country SelectedCountry { get => _selectedCountry; set { _selectedCountry = value; CountryID = value?.CountryID; OnPropertyChanged(nameof(SelectedCountry)); } } // this is where we set the  Id
        /// <summary>
        /// Sets CityLocation through its setter. The new selection's description then matches, so
        /// the check there keeps the selection; a null selection clears the ID.
        /// </summary>
        [JsonIgnore]
        public CityLocation SelectedCityLocation { get => _selectedCityLocation; set { _selectedCityLocation = value; CityLocationID = value?.CityLocationID; this.CityLocation = (value?.Description).EmptyIfNull(); OnPropertyChanged(nameof(SelectedCityLocation)); } }
        /// <summary>
        /// The defaults go through the setters, so a new instance already agrees to notifications
        /// and personal information. Only the privacy and terms agreement is then needed for
        /// CanCreateAccount to become true.
        /// </summary>
        public LoyaltyMemberSignup()
        {
            try
            {
                IsAgree_Notifications = true;
                IsAgree_PersonnalInformation = true;

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// A null media clears both the file and the flag. Otherwise the file is stored before the
        /// flag is set, so a handler reacting to HasNicPicture already sees the file.
        /// </summary>
        public void SetNicPicture(Media media)
        {
            try
            {
                if (media != null)  //success
                {
                    NicMediaFile = media;
                    HasNicPicture = true;
                }
                else
                {
                    HasNicPicture = false;
                    NicMediaFile = null;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
    }
}
