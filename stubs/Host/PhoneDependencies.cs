// The phone stand-in (stubs/Host): does on this machine what MainActivity and Android do for the app.
// This file: the platform services of the Android head (003_BCardDroid/src/Dependencies and
// Services.DeviceInstallationService) for this phone: the culture, the phone's contacts (vCard files in the
// contacts folder), the database folder, image resizing, and the device installation with its push token.

#region using

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GaltaDor.Models;
using GaltaDor.Services;
using JalteTo.Mobile.Core.Database;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using Plugin.DeviceInfo;
using SkiaSharp;
using Xamarin.Essentials;

#endregion

namespace GaltaDor.Host
{
    /// <summary>The phone's language: the culture of this machine, else "en" (as LocalizeCulture falls back).</summary>
    public class PhoneLocalizeCulture : ILocalizeCulture
    {
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var culture = CultureInfo.CurrentUICulture;
            return string.IsNullOrEmpty(culture.Name) ? new CultureInfo("en") : culture;
        }
    }

    /// <summary>The app's private files folder (Android's SpecialFolder.Personal), where the databases live.</summary>
    public class PhoneDatabasePathService : IDatabasePathService
    {
        public string GetDatabasePath()
        {
            try
            {
                return FileSystem.AppDataDirectory;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }

    /// <summary>
    /// The phone's address book: each saved contact becomes a vCard file in the "contacts" folder of the phone's
    /// data folder, with the rows the Android service writes (name, organisation, phones, e-mail, web site, address).
    /// </summary>
    public class PhoneContactService : IPhoneContactService
    {
        public static string ContactsDirectory => Path.Combine(Phone.DataDirectory, "contacts");

        public bool SaveContactToPhone(GaltaDor.Models.Contact contact)
        {
            try
            {
                var card = new StringBuilder();
                card.AppendLine("BEGIN:VCARD");
                card.AppendLine("VERSION:3.0");
                card.AppendLine("FN:" + Escape(contact.FullName));

                // As on Android: job title and department only come with a company, and a null field fails the save.
                if (contact.Company.Length > 0)
                {
                    card.AppendLine("ORG:" + Escape(contact.Company) + (contact.Department.Length > 0 ? ";" + Escape(contact.Department) : ""));

                    if (contact.JobTitle.Length > 0)
                    {
                        card.AppendLine("TITLE:" + Escape(contact.JobTitle));
                    }
                }

                if (contact.MobilePhone.Length > 0)
                {
                    card.AppendLine("TEL;TYPE=CELL:" + Escape(contact.MobilePhone));
                }

                if (contact.WorkPhone.Length > 0)
                {
                    card.AppendLine("TEL;TYPE=WORK:" + Escape(contact.WorkPhone));
                }

                if (contact.Fax.Length > 0)
                {
                    card.AppendLine("TEL;TYPE=FAX:" + Escape(contact.Fax));
                }

                if (contact.Email.Length > 0)
                {
                    card.AppendLine("EMAIL;TYPE=WORK:" + Escape(contact.Email));
                }

                if (contact.Website.Length > 0)
                {
                    card.AppendLine("URL:" + Escape(contact.Website));
                }

                if (contact.Address.Length > 0)
                {
                    card.AppendLine("ADR;TYPE=WORK:;;" + Escape(contact.Address) + ";;;;");
                }

                card.AppendLine("END:VCARD");

                // Every save adds a new contact, as a new raw contact does on Android.
                Directory.CreateDirectory(ContactsDirectory);
                var name = string.Concat((contact.FullName ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim();
                if (name.Length == 0)
                {
                    name = "contact";
                }
                var path = Path.Combine(ContactsDirectory, name + ".vcf");
                for (int i = 2; File.Exists(path); i++)
                {
                    path = Path.Combine(ContactsDirectory, name + " (" + i + ").vcf");
                }
                File.WriteAllText(path, card.ToString());

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        private static string Escape(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }

    /// <summary>Resizes to exactly width x height (aspect not kept, nearest neighbour), JPEG at quality 100, as the Android service does.</summary>
    public class PhoneImageService : IImageService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var original = SKBitmap.Decode(imageData))
            using (var resized = original.Resize(new SKImageInfo((int)width, (int)height), SKFilterQuality.None))
            using (var image = SKImage.FromBitmap(resized))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 100))
            {
                return data.ToArray();
            }
        }
    }

    /// <summary>
    /// The device's registration for push notifications (BCard.Droid.Services.DeviceInstallationService): an FCM
    /// installation with the device's id and the push token that Firebase gave this phone, both kept in the data folder.
    /// </summary>
    public class PhoneDeviceInstallationService : IDeviceInstallationService
    {
        public string Token { get; set; }

        /// <summary>The phone has Google Play services.</summary>
        public bool NotificationsSupported => true;

        public string GetDeviceId()
        {
            // Android's ANDROID_ID.
            return CrossDeviceInfo.Current.Id;
        }

        public DeviceInstallation GetDeviceInstallation(params string[] tags)
        {
            if (!NotificationsSupported || string.IsNullOrWhiteSpace(Token))
            {
                return null;
            }

            var installation = new DeviceInstallation
            {
                InstallationId = GetDeviceId(),
                Platform = "fcm",
                PushChannel = Token
            };
            installation.Tags.AddRange(tags);
            return installation;
        }

        /// <summary>The FCM registration token of this phone's installation of the app.</summary>
        public static string GetPushToken()
        {
            return StoredValue("fcm_token", () => Guid.NewGuid().ToString("N") + ":APA91b" + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_'));
        }

        private static string StoredValue(string name, Func<string> create)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, name);
            if (File.Exists(path))
            {
                return File.ReadAllText(path).Trim();
            }
            var value = create();
            File.WriteAllText(path, value);
            return value;
        }
    }
}
