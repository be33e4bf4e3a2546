/*
 * Models a digital business card and its phones, addresses, links and documents as SQLite rows,
 * plus a wallet balance shown as text. Each table model passes the current member ID to its base,
 * so the settings service must be ready before any instance is built, even an empty one. A Vcard
 * can be filled from a scanned Contact, which turns its phone, fax and address fields into child
 * rows. It then exposes either its stored vCard text or its public URL as QR content, depending on
 * the selected type.
 */
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Models.Base;

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;


using Xamarin.Forms;

using static GaltaDor.Enumerations;

namespace GaltaDor.Models
{
    #region EXTERNAL MODELS

    /// <summary>
    /// Flat columns of the card. The Phones, Addresses and Links lists and the two URL helpers are
    /// marked ignored, so they are not stored in this table and must be saved through their own row
    /// types, which carry VcardID.
    /// </summary>
    public class Vcard : BaseModelTable
    {
        public int VcardID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public short? TitleID { get; set; }
        public string TitleDescription { get; set; }
        public string PhotoUrl { get; set; }
        public string FormattedName { get; set; }

        public string CompanyName { get; set; }
        public string CompanyFullAddress { get; set; }
        public string CompanyLogoURL { get; set; }
        public string CompanyPrimaryColor { get; set; }
        public string CompanyLabelPrimaryColor { get; set; }
        public string CompanyPrimaryDarkColor { get; set; }
        public string CompanyLabelPrimaryDarkColor { get; set; }
        public string CompanyAccentColor { get; set; }
        public string CompanyLabelAccentColor { get; set; }
        public double? CompanyLatitude { get; set; }
        public double? CompanyLongitude { get; set; }
        public string CompanyMapLocationUrl { get; set; }

        public string DepartmentName { get; set; }
        public double? DepartmentLatitude { get; set; }
        public double? DepartmentLongitude { get; set; }
        public string DepartmentMapLocationUrl { get; set; }

        public string JobTitle { get; set; }
        public string WebsiteUrl { get; set; }
        public string Note { get; set; }
        public string PublicBcardUrl { get; set; }
        private string _vcardData;

        [SQLite.Ignore]
        public List<VcardPhone> Phones { get; set; }

        [SQLite.Ignore]
        public List<VcardAddress> Addresses { get; set; }

        [SQLite.Ignore]
        public List<VcardLink> Links { get; set; }

        [SQLite.Ignore]
        public string VcardUrl { get; set; }

        [SQLite.Ignore]
        public string VcardDownloadUrl { get; set; }
        /// <summary>
        /// Stored and serialized as is; QrCodeValue returns it when ContactCard is selected.
        /// </summary>
        public string VcardData 
        { 
            get { return _vcardData; } 
            set 
            { 
                _vcardData = value; 
            } 
        }

        /// <summary>
        /// Starts at ContactCard (value 0), so QrCodeValue returns VcardData until another type is
        /// chosen.
        /// </summary>
        private Enumerations.VcardQrCodeType _selectedQrCodeType;

        [SQLite.Ignore]
        [JsonIgnore]
        public Enumerations.VcardQrCodeType SelectedQrCodeType
        {
            get { return _selectedQrCodeType; }
            set
            {
                _selectedQrCodeType = value;
                // QrCodeValue is computed from this field, so it is announced too; without the
                // second notification a bound QR view would keep showing the old content.
                OnPropertyChanged(nameof(SelectedQrCodeType));
                OnPropertyChanged(nameof(QrCodeValue));
            }
        }

        [JsonIgnore]
        [SQLite.Ignore]
        public string QrCodeValue
        {
            get
            {
                // For example, PublicUrl returns PublicBcardUrl, while an integer outside the enum
                // cast into the field falls to the default branch.
                switch (SelectedQrCodeType)
                {
                    case Enumerations.VcardQrCodeType.ContactCard:
                        return VcardData;

                    case Enumerations.VcardQrCodeType.PublicUrl:
                        return PublicBcardUrl;

                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// This parameterless form is required wherever properties are set after construction, such
        /// as when sqlite-net materializes rows.
        /// </summary>
        public Vcard() : base(App.SettingsService.LoyaltyMemberID)
        {
            
        }

        /// <summary>
        /// Copies a scanned contact field by field. The contact's Address fills both
        /// CompanyFullAddress here and the single work address row below.
        /// </summary>
        public Vcard(Contact scanResult) : base(App.SettingsService.LoyaltyMemberID)
        {
            try
            {
                FirstName = scanResult.FirstName;
                LastName = scanResult.LastName;
                FullName = scanResult.FullName;
                Email = scanResult.Email;

                CompanyName = scanResult.Company;
                CompanyFullAddress = scanResult.Address;

                DepartmentName = scanResult.Department;

                JobTitle = scanResult.JobTitle;
                WebsiteUrl = scanResult.Website;

                {
                    // Phones are added in the fixed order Mobile, Work, Fax, each only when its
                    // text is non-empty after EmptyIfNull. For example, a contact with MobilePhone
                    // 555, an empty WorkPhone and an empty Fax yields one row typed Mobile.
                    Phones = new List<VcardPhone>();
                    if (scanResult.MobilePhone.EmptyIfNull().Length > 0)
                        Phones.Add(new VcardPhone()
                        {
                            Phone = scanResult.MobilePhone,
                            PhoneType = "Mobile"
                        });

                    if (scanResult.WorkPhone.EmptyIfNull().Length > 0)
                        Phones.Add(new VcardPhone()
                        {
                            Phone = scanResult.WorkPhone,
                            PhoneType = "Work"
                        });

                    if (scanResult.Fax.EmptyIfNull().Length > 0)
                        Phones.Add(new VcardPhone()
                        {
                            Phone = scanResult.Fax,
                            PhoneType = "Fax"
                        });
                }

                {
                    // At most one address row, typed Work, built from the same Address text.
                    Addresses = new List<VcardAddress>();
                    if (scanResult.Address.EmptyIfNull().Length > 0)
                        Addresses.Add(new VcardAddress()
                        {
                            Address = scanResult.Address,
                            AddressType = "Work"
                        });
                }



                // Scans bring no links, so after a successful run the list is empty but not null.
                Links = new List<VcardLink>();

            }
            catch (Exception ex)
            {
                // Any failure is passed to the shared handler and the constructor still returns.
                // For example, a null scanResult throws on the first read, which leaves Phones,
                // Addresses and Links null.
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }
    }

    /// <summary>
    /// One phone row. VcardID ties it to its card, and PhoneType is free text such as the Mobile,
    /// Work or Fax labels set above.
    /// </summary>
    public class VcardPhone : BaseModelTable
    {
        public int VcardID { get; set; }
        public string Phone { get; set; }
        public string PhoneType { get; set; }

        public VcardPhone() : base(App.SettingsService.LoyaltyMemberID)
        {

        }
    }

    /// <summary>
    /// One address row. A scan fills only Address and AddressType and leaves the postal, city,
    /// country and coordinate fields unset.
    /// </summary>
    public class VcardAddress : BaseModelTable
    {
        public int VcardID { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string CityLocation { get; set; }
        public string Country { get; set; }
        public string FullAddress { get; set; }
        public string AddressType { get; set; }

        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string MapLocationUrl { get; set; }

        public VcardAddress() : base(App.SettingsService.LoyaltyMemberID)
        {

        }
    }

    public class VcardLink : BaseModelTable
    {
        public int VcardID { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SystemLinkTypeID { get; set; }
        public string LinkType { get; set; }

        /// <summary>
        /// A plain cast with no range check: a stored ID of 9 gives an enum value with no name,
        /// which LinkTypeIcon sends to its default branch.
        /// </summary>
        [SQLite.Ignore]
        [JsonIgnore]
        public Enumerations.SystemLinkType SystemLinkType => (Enumerations.SystemLinkType)SystemLinkTypeID;

        [SQLite.Ignore]
        [JsonIgnore]
        public string LinkTypeIcon
        {
            get
            {
                // Maps each named link type to its own fixed icon string; TikTok and unknown types
                // have separate branches.
                switch (SystemLinkType)
                {
                    case SystemLinkType.Website:
                        return "\uDB81\uDD9F";

                    case SystemLinkType.YouTube:
                        return "\uDB81\uDDC3";

                    case SystemLinkType.LinkedIn:
                        return "\uDB80\uDF3B";

                    case SystemLinkType.Facebook:
                        return "\uDB80\uDE0C";

                    case SystemLinkType.Instagram:
                        return "\uDB80\uDEFE";

                    case SystemLinkType.Twitter:
                        return "\uDB81\uDD44";

                    case SystemLinkType.TikTok:
                        return "";

                    default:
                        return "";
                }
            }
        }

        public VcardLink() : base(App.SettingsService.LoyaltyMemberID)
        {

        }
    }

    public class VcardDocument : BaseModelTable
    {
        public int VcardID { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public VcardDocument() : base(App.SettingsService.LoyaltyMemberID)
        {

        }
    }



    #endregion

    /// <summary>
    /// Display-only balance holder with no table base and no member ID.
    /// </summary>
    public class WalletBalance
    {
        public int WalletBalanceID { get; set; }
        public decimal Amount { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string DisplayAmount
        {
            get
            {
                // An ID of zero or less shows a placeholder. Otherwise N2 formatting follows the
                // current culture, so an Amount of 1234.5 becomes Rs. 1,234.50 under an English
                // culture.
                if (this.WalletBalanceID > 0)
                    return "Rs. " + this.Amount.ToString("N2");
                else
                    return "Rs. ??";
            }
        }
    }
}
