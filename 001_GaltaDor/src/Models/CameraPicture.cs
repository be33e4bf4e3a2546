/*
 * Holds a captured picture as raw bytes tied to a transaction. It shows the bytes as a bindable
 * image and the numeric transaction type as an enumeration. Only the bytes and the two IDs are
 * stored and serialized.
 */
using System.IO;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Models.Base;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace GaltaDor.Models
{
    public class CameraPicture : BaseModelTable
    {
        byte[] _pictureBytes;

        public byte[] PictureBytes
        {
            get { return _pictureBytes; }
            set
            {
                _pictureBytes = value;
                OnPropertyChanged(nameof(PictureBytes));
                // ImageSource is computed from the bytes, so its change is raised too; otherwise a
                // bound image would keep the old picture.
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public int SystemTransactionTypeID { get; set; }

        [Ignore, JsonIgnore]
        public Enumerations.SystemTransactionType SystemTransactionType
        {
            get
            {
                // A plain cast, so an ID with no matching member gives an unnamed enum value, not
                // an error.
                return ((Enumerations.SystemTransactionType)SystemTransactionTypeID);
            }

        }

        public int TransactionID { get; set; }

        [JsonIgnore]
        [Ignore]
        public ImageSource ImageSource
        {
            get
            {
                if (PictureBytes != null && PictureBytes.Length > 0)
                {
                    // Null or empty bytes give no image; otherwise the factory builds a new stream
                    // over the same array on each call.
                    return ImageSource.FromStream(() => new MemoryStream(PictureBytes));
                }
                return null;
            }
        }

        public CameraPicture() : base(App.SettingsService.LoyaltyMemberID) { }
    }
}
