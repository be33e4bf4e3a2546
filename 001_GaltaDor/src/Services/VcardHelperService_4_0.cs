/*
 * Turns a Vcard model into vCard 4.0 text and can save it as a .vcf file in the app cache folder.
 * CreateVCard writes the name with an optional title prefix and the organization with an optional
 * department. It then writes the job title, phones, fully structured addresses, email, website and
 * note, and it logs then rethrows any failure. SaveVCard calls CreateVCard and writes the result
 * under the contact's FullName. ConvertImageURLToBase64 and GetImage download an image and encode
 * it as base64, and GetSample returns a fixed demonstration contact.
 */
using JalteTo.Mobile.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using GaltaDor.Models;
using Xamarin.Essentials;

namespace GaltaDor.Services
{
    public static class VcardHelperService_4_0
    {
        #region String constants
        private const string NewLine = "\r\n";
        private const string Separator = ";";
        private const string Header = "BEGIN:VCARD" + NewLine + "VERSION:4.0";
        private const string Name = "N:";
        private const string FormattedName = "FN:";
        private const string OrganizationName = "ORG:";
        private const string TitlePrefix = "TITLE:";
        private const string PhotoPrefix = "PHOTO; MEDIATYPE=image/jpeg:";
        private const string PhonePrefix = "TEL;TYPE=";
        private const string PhoneSubPrefix = ":";
        private const string AddressPrefix = "ADR;TYPE=";
        private const string AddressSubPrefix = ":;;";
        private const string EmailPrefix = "EMAIL:";
        private const string WebsiteUrlPrefix = "URL:";
        private const string NotePrefix = "NOTE:";
        private const string Footer = "END:VCARD";
        #endregion


        /// <summary>
        /// Each optional property is written only when its string is non-empty, in a fixed order
        /// with CRLF line ends. Phones and Addresses are enumerated without a null check, so both
        /// must be lists; an empty list writes nothing.
        /// </summary>
        public static string CreateVCard(Vcard contact, bool includePictureBytes = true)
        {
            try
            {
                StringBuilder vcard = new StringBuilder();
                vcard.Append(Header);
                vcard.Append(NewLine);

                if (!string.IsNullOrEmpty(contact.FirstName) || !string.IsNullOrEmpty(contact.LastName))
                {
                    vcard.Append(Name);
                    // N components run family; given; additional; prefix, so the ";;" places
                    // TitleDescription in the prefix slot. "Doe", "John" and "Mr" give
                    // "N:Doe;John;;Mr", and without a title the line is "N:Doe;John".
                    var name = contact.LastName + Separator + contact.FirstName;

                    if (!string.IsNullOrEmpty(contact.TitleDescription))
                    {
                        name = name + ";;" + contact.TitleDescription;
                    }
                    vcard.Append(name);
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
                    if (!string.IsNullOrEmpty(contact.DepartmentName))
                    {
                        // A department becomes the second ORG component, for example "ORG:Sample
                        // Ltd;Sales". Without a company the department is not written at all.
                        vcard.Append(Separator);
                        vcard.Append(contact.DepartmentName);
                    }

                    vcard.Append(NewLine);
                }

                if (!string.IsNullOrEmpty(contact.JobTitle))
                {
                    vcard.Append(TitlePrefix);
                    vcard.Append(contact.JobTitle);
                    vcard.Append(NewLine);
                }

                foreach (VcardPhone phone in contact.Phones)
                {
                    // Phone lines carry the type and the number with no VOICE marker, for example
                    // "TEL;TYPE=Mobile:+10000000001".
                    vcard.Append(PhonePrefix);
                    vcard.Append(phone.PhoneType);
                    vcard.Append(PhoneSubPrefix);
                    vcard.Append(phone.Phone);
                    vcard.Append(NewLine);
                }

                foreach (VcardAddress address in contact.Addresses)
                {
                    // Components follow the vCard ADR order: post office box, extended, street,
                    // locality, region, postal code, country. The sample home address with no city
                    // or postal code becomes "ADR;TYPE=Home:;;12, Sample Street, Sample
                    // Town;;;;Mauritius;". Every address gets the same country.
                    vcard.Append(AddressPrefix);
                    vcard.Append(address.AddressType);
                    vcard.Append(AddressSubPrefix);
                    vcard.Append(address.Address);
                    vcard.Append(';');
                    vcard.Append(address.CityLocation); // Locality
                    vcard.Append(';');
                    vcard.Append(';'); // Region
                    vcard.Append(address.PostalCode); // Postal Code
                    vcard.Append(';');
                    vcard.Append("Mauritius");   // Country
                    vcard.Append(';');
                    vcard.Append(NewLine);
                }

                if (!string.IsNullOrEmpty(contact.Email))
                {
                    vcard.Append(EmailPrefix);
                    vcard.Append(contact.Email);
                    vcard.Append(NewLine);
                }

                if (!string.IsNullOrEmpty(contact.WebsiteUrl))
                {
                    vcard.Append(WebsiteUrlPrefix);
                    vcard.Append(contact.WebsiteUrl);
                    vcard.Append(NewLine);
                }

                if (!string.IsNullOrEmpty(contact.Note))
                {
                    vcard.Append(NotePrefix);
                    vcard.Append(contact.Note);
                    vcard.Append(NewLine);
                }

                vcard.Append(Footer);
                // The finished card is also echoed to the console before it is returned.
                System.Console.WriteLine(vcard.ToString());
                return vcard.ToString();
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown, so SaveVCard and other callers still receive
                // the exception.
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }



        /// <summary>
        /// Builds the card text, writes it to the cache folder and returns the path. Any failure is
        /// logged and rethrown.
        /// </summary>
        public static string SaveVCard(Vcard contact)
        {
            try
            {
                string vcard = CreateVCard(contact, false);
                // The file name is FullName plus ".vcf", so the sample contact gives "John
                // Doe.vcf". WriteAllText replaces any file already stored under that name.
                string vcardPath = System.IO.Path.Combine(FileSystem.CacheDirectory, contact.FullName + ".vcf");

                System.IO.File.WriteAllText(vcardPath, vcard);

                return vcardPath;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }

        }
        

        /// <summary>
        /// Downloads the image through GetImage and returns its base64 text, or an empty string
        /// when the download gives null.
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
                // GetResponse throws on network failures and on error status codes. The catch
                // below turns every exception into a null result.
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
                        // A known length is read in a single ReadBytes call, which returns fewer
                        // bytes if the stream ends first.
                        buf = br.ReadBytes(len);
                    }
                    br.Close();
                }

                _stream.Close();
                httpWebResponse.Close();
            }
            catch (Exception)
            {
                // Callers treat null as "no image", so download errors never leave this method.
                buf = null;
            }

            return (buf);
        }






        /// <summary>
        /// Builds a fixed demonstration contact with two addresses and two phones. It does not set
        /// DepartmentName, Note, or the addresses' city and postal code, so those parts are not
        /// filled by this sample.
        /// </summary>
        public static Vcard GetSample()
        {
            var contact = new Vcard()
            {
                FirstName = "John",
                LastName = "Doe",
                TitleDescription = "Mr",
                FormattedName = "John Doe",
                FullName = "John Doe", // SaveVCard names the file after FullName
                Email = "john.doe@sample.example",
                PhotoUrl = "https://media.sample.example/photos/profile.jpg",
                CompanyName = "Sample Ltd",
                JobTitle = "Software Developer",
                CompanyFullAddress = "1st Floor, Business Park, Sample City",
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
