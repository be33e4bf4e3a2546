/*
 * Turns a Vcard model into vCard 2.1 text and can save that text as a .vcf file in the app cache
 * folder. CreateVCard writes the header and then one property line for each non-empty name,
 * organization, title and email field. It also writes one line per phone and per address, plus an
 * optional photo that ConvertImageURLToBase64 fetches through GetImage and encodes. SaveVCard
 * calls CreateVCard with the photo included and returns the path it wrote. GetSample builds a
 * fixed demonstration contact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using GaltaDor.Models;
using JalteTo.Mobile.Core.Extensions;
using Xamarin.Essentials;

namespace GaltaDor.Services
{
    public static class VcardHelperService_2_1
    {
        #region String constants
        private const string NewLine = "\r\n";
        private const string Separator = ";";
        private const string Header = "BEGIN:VCARD" + NewLine + "VERSION:2.1";
        private const string Name = "N:";
        private const string FormattedName = "FN:";
        private const string OrganizationName = "ORG:";
        private const string TitlePrefix = "TITLE:";
        private const string PhotoPrefix = "PHOTO;ENCODING=BASE64;JPEG:";
        private const string PhonePrefix = "TEL;TYPE=";
        private const string PhoneSubPrefix = ",VOICE:";
        private const string AddressPrefix = "ADR;TYPE=";
        private const string AddressSubPrefix = ":;;";
        private const string EmailPrefix = "EMAIL:";
        private const string Footer = "END:VCARD";
        #endregion


        /// <summary>
        /// Properties are written in a fixed order and each line ends with CRLF. Null or empty
        /// strings skip their line. Phones and Addresses are enumerated without a check, so both
        /// must be non-null lists; an empty list writes nothing. When includePictureBytes is false,
        /// no download is attempted.
        /// </summary>
        public static string CreateVCard(Vcard contact, bool includePictureBytes = true)
        {
            StringBuilder vcard = new StringBuilder();
            vcard.Append(Header);
            vcard.Append(NewLine);

            // The N line is written when either name part is present, family name first. FirstName
            // "John" and LastName "Doe" give "N:Doe;John;", and a first name alone gives
            // "N:;John;".
            if (!string.IsNullOrEmpty(contact.FirstName) || !string.IsNullOrEmpty(contact.LastName))
            {
                vcard.Append(Name);
                vcard.Append(contact.LastName);
                vcard.Append(Separator);
                vcard.Append(contact.FirstName);
                vcard.Append(Separator);
                vcard.Append(NewLine);
            }

            if (!string.IsNullOrEmpty(contact.FormattedName))
            {
                vcard.Append(FormattedName);
                vcard.Append(contact.FormattedName);
                vcard.Append(NewLine);
            }

            if (!string.IsNullOrEmpty(contact.CompanyName))
            {
                vcard.Append(OrganizationName);
                vcard.Append(contact.CompanyName);
                vcard.Append(NewLine);
            }

            if (!string.IsNullOrEmpty(contact.JobTitle))
            {
                vcard.Append(TitlePrefix);
                vcard.Append(contact.JobTitle);
                vcard.Append(NewLine);
            }

            // A photo that cannot be downloaded gives no bytes, and then no photo property is written.
            var base64Image = includePictureBytes && !string.IsNullOrEmpty(contact.PhotoUrl) ? ConvertImageURLToBase64(contact.PhotoUrl) : string.Empty;
            if (base64Image.Length > 0)
            {
                vcard.Append(PhotoPrefix);
                vcard.Append(base64Image);
                vcard.Append(NewLine);
                // The second CRLF leaves a blank line after the base64 value, which is how vCard
                // 2.1 marks the end of BASE64-encoded data.
                vcard.Append(NewLine);
            }

            foreach (VcardPhone phone in contact.Phones)
            {
                // Each phone becomes one line such as "TEL;TYPE=Mobile,VOICE:+10000000001", and
                // PhoneType is copied verbatim into the TYPE parameter.
                var ph = PhonePrefix + phone.PhoneType + PhoneSubPrefix + phone.Phone;
                vcard.Append(ph);
                vcard.Append(NewLine);
            }

            foreach (VcardAddress address in contact.Addresses)
            {
                // The two empty components after the colon are the post office box and extended
                // address. The whole Address string therefore lands in the street component,
                // giving "ADR;TYPE=Home:;;12, Sample Street, Sample Town".
                vcard.Append(AddressPrefix);
                vcard.Append(address.AddressType);
                vcard.Append(AddressSubPrefix);
                vcard.Append(address.Address);
                vcard.Append(NewLine);
            }

            if (!string.IsNullOrEmpty(contact.Email))
            {
                vcard.Append(EmailPrefix);
                vcard.Append(contact.Email);
                vcard.Append(NewLine);
            }

            // The card ends with END:VCARD and has no trailing line break.
            vcard.Append(Footer);

            return vcard.ToString();
        }



        /// <summary>
        /// Writes the 2.1 text with the photo embedded, so saving waits on the image download
        /// whenever PhotoUrl is set. It returns the full path of the written file.
        /// </summary>
        public static string SaveVCard(Vcard contact)
        {
            string vcard = CreateVCard(contact, true);

            // Characters a file name cannot hold, path separators included, become '_', so the file stays in the cache folder.
            string fileName = string.Join("_", contact.FormattedName.EmptyIfNull().Split(Path.GetInvalidFileNameChars()));
            // A null or empty FormattedName falls back to "vcard.vcf". "Mr. John Doe" gives "Mr.
            // John Doe.vcf".
            string vcardPath = System.IO.Path.Combine(FileSystem.CacheDirectory, (fileName.Length > 0 ? fileName : "vcard") + ".vcf");

            // File.WriteAllText replaces any file already at that path, so two contacts with the
            // same formatted name end up in one file, holding the later card.
            System.IO.File.WriteAllText(vcardPath, vcard);

            return vcardPath;
        }
        


        /// <summary>
        /// Returns the base64 text of the downloaded image, or an empty string when GetImage gives
        /// null. CreateVCard relies on that empty string to leave out the photo line.
        /// </summary>
        public static string ConvertImageURLToBase64(string url)
        {
            StringBuilder _sb = new StringBuilder();

            Byte[] _byte = GetImage(url);
            if (_byte == null)
            {
                return string.Empty;
            }

            _sb.Append(Convert.ToBase64String(_byte, 0, _byte.Length));
            return _sb.ToString();

        }


        /// <summary>
        /// Gets the image - utility function
        /// </summary>
        /// <param name="url">Complete URL of the image</param>
        /// <returns>Array of bytes</returns>
        private static byte[] GetImage(string url)
        {
            System.IO.Stream _stream = null;
            byte[] buf;

            try
            {
                // GetResponse throws for unreachable hosts and for error status codes. The catch
                // below turns each such failure into a null result.
                HttpWebResponse httpWebResponse = (HttpWebResponse)((HttpWebRequest)System.Net.WebRequest.Create(url)).GetResponse();
                _stream = httpWebResponse.GetResponseStream();

                using (BinaryReader br = new BinaryReader(_stream))
                {
                    int len = (int)(httpWebResponse.ContentLength);
                    if (len < 0)
                    {
                        // A chunked answer reports no length (-1): the stream is read to its end.
                        MemoryStream ms = new MemoryStream();
                        _stream.CopyTo(ms);
                        buf = ms.ToArray();
                    }
                    else
                    {
                        // A known length is read in one ReadBytes call, which returns fewer bytes
                        // if the stream ends before that count.
                        buf = br.ReadBytes(len);
                    }
                    br.Close();
                }

                _stream.Close();
                httpWebResponse.Close();
            }
            catch (Exception)
            {
                // Any exception, including a malformed URL rejected by WebRequest.Create, yields
                // null instead of propagating to CreateVCard.
                buf = null;
            }

            return (buf);
        }






        /// <summary>
        /// Builds a fixed demonstration contact with two addresses and two phones. The 2.1 writer
        /// does not use its TitleDescription, WebsiteUrl, VcardUrl or VcardDownloadUrl values.
        /// </summary>
        public static Vcard GetSample()
        {
            var contact = new Vcard()
            {
                FirstName = "John",
                LastName = "Doe",
                TitleDescription = "Mr",
                FormattedName = "Mr. John Doe",
                Email = "john.doe@sample.example",
                PhotoUrl = "https://cards.sample.example/files/me.jpg",
                CompanyName = "Sample Ltd",
                JobTitle = "Software Developer",
                WebsiteUrl = "https://www.sample.example",
                Addresses = new List<VcardAddress>()
                        {
                            new VcardAddress()
                            {
                                Address = "12, Sample Street, Sample Town",
                                AddressType = "Home"
                            },
                            new VcardAddress()
                            {
                                Address = "1st Floor, Business Park, Sample City",
                                AddressType = "Work"
                            }
                        },
                Phones = new List<VcardPhone>()
                        {
                            new VcardPhone()
                            {
                                Phone = "+10000000001",
                                PhoneType = "Mobile"
                            },
                            new VcardPhone()
                            {
                                Phone = "+10000000002",
                                PhoneType = "Work"
                            }
                        },
                VcardUrl = "https://cards.sample.example/qr/john-doe?scn=qr",
                VcardDownloadUrl = "https://cards.sample.example/files/vcard/sample.vcf"
            };

            return contact;
        }
    }
}
