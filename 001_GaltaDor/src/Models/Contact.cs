/*
 * Stores a contact's details with a business card image and thumbnail, each reachable by URL or by
 * attached media. Each image getter takes the first usable source in a fixed order and turns any
 * failure into a handled exception and no image. The media setters announce the matching image
 * property so bindings refresh. The constructor starts the multi-value lists empty.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Models.Base;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace GaltaDor.Models
{
    public class Contact : BaseModelTable
    {
        Media _media_BusinessCardImage;
        Media _media_BusinessCardImageThumbnail;

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }

        public string Company { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }

        public string Email { get; set; }
        public string WorkPhone { get; set; }
        public string MobilePhone { get; set; }
        public string Fax { get; set; }
        public string Website { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }

        /// <summary>
        /// These three fields identify the stored full-size card image; the image getter below
        /// reads only the URL.
        /// </summary>
        public Guid? MediaFileGUID_BusinessCardImage { get; set; }
        public int? MediaFileID_BusinessCardImage { get; set; }
        public string MediaFileUrl_BusinessCardImage { get; set; }

        [Ignore, JsonIgnore]
        public ImageSource ImageSource_BusinessCardImage
        {
            get
            {
                // Source order: this object's URL, then the attached media's URL, then the media's
                // bytes if its type is image. A card with both a URL and bytes shows the URL.
                try
                {
                    if (!string.IsNullOrEmpty(MediaFileUrl_BusinessCardImage))
                    {
                        // The Uri constructor throws on a malformed or relative string, which
                        // lands in the catch below instead of reaching the binding.
                        return ImageSource.FromUri(new Uri(MediaFileUrl_BusinessCardImage));
                    }
                    else if (Media_BusinessCardImage != null && !string.IsNullOrEmpty(Media_BusinessCardImage.MediaURL))
                    {
                        return ImageSource.FromUri(new Uri(Media_BusinessCardImage.MediaURL));
                    }
                    else if (Media_BusinessCardImage != null && Media_BusinessCardImage.MediaBytes != null && Media_BusinessCardImage.MediaBytes.Length > 0 && Media_BusinessCardImage.SystemMediaType == SystemMediaType.Image)
                    {
                        return ImageSource.FromStream(() => new MemoryStream(Media_BusinessCardImage.MediaBytes));
                    }
                    return null;
                }
                catch (Exception e)
                {
                    // The error goes to the shared handler and the property yields null, so a bad
                    // URL shows no image rather than breaking the page.
                    ExceptionHandler.HandleException(e);
                    return null;
                }
            }
        }

        public Guid? MediaFileGUID_BusinessCardThumbnail { get; set; }
        public int? MediaFileID_BusinessCardThumbnail { get; set; }
        public string MediaFileUrl_BusinessCardThumbnail { get; set; }

        /// <summary>
        /// Same three-step choice as the full-size image, but reading the thumbnail fields and the
        /// thumbnail media.
        /// </summary>
        [Ignore, JsonIgnore]
        public ImageSource ImageSource_BusinessCardThumbnail
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(MediaFileUrl_BusinessCardThumbnail))
                    {
                        return ImageSource.FromUri(new Uri(MediaFileUrl_BusinessCardThumbnail));
                    }
                    else if (Media_BusinessCardThumbnail != null && !string.IsNullOrEmpty(Media_BusinessCardThumbnail.MediaURL))
                    {
                        return ImageSource.FromUri(new Uri(Media_BusinessCardThumbnail.MediaURL));
                    }
                    else if (Media_BusinessCardThumbnail != null && Media_BusinessCardThumbnail.MediaBytes != null && Media_BusinessCardThumbnail.MediaBytes.Length > 0 && Media_BusinessCardThumbnail.SystemMediaType == SystemMediaType.Image)
                    {
                        return ImageSource.FromStream(() => new MemoryStream(Media_BusinessCardThumbnail.MediaBytes));
                    }
                    return null;
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Not a table column. It raises change notices for itself and its derived image source, so
        /// a bound image updates when media is attached.
        /// </summary>
        [Ignore]
        public Media Media_BusinessCardImage
        {
            get { return _media_BusinessCardImage; }
            set
            {
                _media_BusinessCardImage = value;
                OnPropertyChanged(nameof(Media_BusinessCardImage));
                OnPropertyChanged(nameof(ImageSource_BusinessCardImage));
            }
        }
        /// <summary>
        /// Raises the thumbnail image source change for the same reason.
        /// </summary>
        [Ignore]
        public Media Media_BusinessCardThumbnail
        {
            get { return _media_BusinessCardImageThumbnail; }
            set
            {
                _media_BusinessCardImageThumbnail = value;
                OnPropertyChanged(nameof(Media_BusinessCardThumbnail));
                OnPropertyChanged(nameof(ImageSource_BusinessCardThumbnail));
            }
        }

        /// <summary>
        /// Extra addresses, numbers and sites are kept outside the table; the constructor creates
        /// these lists, so a new instance holds empty lists, not null.
        /// </summary>
        [Ignore]
        public List<string> Emails { get; set; }
        [Ignore]
        public List<string> Phones { get; set; }
        [Ignore]
        public List<string> Websites { get; set; }

        bool _isSelected;
        /// <summary>
        /// A UI-only selection flag, neither stored nor serialized; its setter raises a change so a
        /// bound check mark follows it.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Passes the current member ID from settings to the base; the lists are created inside a
        /// handler, so any failure is reported rather than thrown.
        /// </summary>
        public Contact() : base(App.SettingsService.LoyaltyMemberID) 
        {
            try
            {
                Emails = new List<string>();
                Phones = new List<string>();
                Websites = new List<string>();
            } catch(Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }
    }
}
