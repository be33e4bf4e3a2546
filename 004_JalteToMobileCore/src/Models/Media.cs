/*
 * Holds one media item: either a remote URL or the raw bytes of a file, together with its name,
 * extension, capture time and optional coordinates. The type is stored as an integer ID and read
 * back as the SystemMediaType enum. Setting the ID or the bytes also raises change notices for the
 * derived properties, so bound views reload PictureSource. PictureSource prefers the URL, uses the
 * bytes only for images, and otherwise returns null.
 */
using System;
using System.Drawing;
using System.IO;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Models.Base;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Models
{
    public class Media : BaseModelTable
    {
        #region Fields
        private int _systemMediaTypeID;
        private byte[] _mediaBytes;
        #endregion

        #region Properties

        public int MediaFileID { get; set; }

        /// <summary>
        /// This is a plain cast, so an ID with no matching enum member still gives a value; that
        /// value just never equals Image.
        /// </summary>
        public SystemMediaType SystemMediaType => (SystemMediaType)SystemMediaTypeID;

        public int SystemMediaTypeID
        {
            get => _systemMediaTypeID;
            set
            {
                _systemMediaTypeID = value;
                OnPropertyChanged(nameof(SystemMediaTypeID));
                OnPropertyChanged(nameof(SystemMediaType));
            }
        }

        public string MediaURL { get; set; }

        public string Description { get; set; }

        public byte[] MediaBytes
        {
            get => _mediaBytes;
            set
            {
                _mediaBytes = value;
                OnPropertyChanged(nameof(MediaBytes));
                OnPropertyChanged(nameof(PictureSource));
            }
        }
        public string FileName { get; set; }

        public DateTimeOffset DateTaken { get; set; }

        public double? Latitude { get; set; }


        public double? Longitude { get; set; }

        public string FileExtension { get; set; }
        #endregion

        #region Properties : ClientSideOnly
        [JsonIgnore]
        public ImageSource PictureSource
        {
            get
            {
                try
                {
                    // Any non-empty URL wins even when bytes are present. A relative or malformed
                    // URL makes new Uri throw, and the catch below turns that into null.
                    if (MediaURL.EmptyIfNull().Length > 0)
                        return ImageSource.FromUri(new Uri(MediaURL));

                    if (MediaBytes != null && MediaBytes.Length > 0 && SystemMediaType == SystemMediaType.Image)
                        return ImageSource.FromStream(() =>
                        {
                            // The factory builds a new stream on each call and reads MediaBytes
                            // only when it runs, so later changes to the bytes show up on reload.
                            return new MemoryStream(MediaBytes);
                        });

                    return null;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    return null;
                }
            }
        }
        #endregion

        #region Construct
        public Media() : base(0) { }

        public Media(
            int loyaltyMemberID,
            byte[] fileBytes,
            DateTimeOffset dateTaken,
            double? latitude,
            double? longitude,
            string fileName,
            string fileExtension,
            SystemMediaType type
            ) : base(loyaltyMemberID)
        {
            try
            {
                // Replaces the Guid that BaseModel already assigned with another fresh one.
                GUID = Guid.NewGuid();
                FileName = fileName;
                MediaBytes = fileBytes;
                DateTaken = dateTaken;
                Latitude = latitude;
                Longitude = longitude;
                FileExtension = fileExtension;
                // Set last, so the SystemMediaType change notice is raised once all the other
                // fields are filled.
                SystemMediaTypeID = (int)type;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
        #endregion
    }
}
