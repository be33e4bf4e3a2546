/*
 * Static helpers for a Xamarin mobile app: great-circle distance, culture-tolerant number parsing
 * and rounding, connectivity and permission checks that can prompt the user, and device and
 * version details sent with App Center analytics events. The class also builds picker sources for
 * years, months and days, and opens the camera, dialer, email composer and maps. Most methods wrap
 * their work in try/catch. Some log through ExceptionHandler.LogException and rethrow, others pass
 * the error to HandleException and return a fallback such as null or PermissionStatus.Unknown, and
 * the parsing helpers return zero. Analytics_TrackEvent builds on GenerateAnalyticsProperties,
 * which reads GetDeviceUniqueId and GetApplicationVersion.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using Microsoft.AppCenter.Analytics;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalteTo.Mobile.Core.Helpers
{
    public static class Functions
    {
        #region Distance from Latitude Longitude coordinate
        /// <summary>
        /// Uses the spherical law of cosines on coordinates given in degrees. Worked example: (0,0)
        /// to (0,1) in kilometres gives a central angle of 1 degree, then 1 × 60 × 1.1515 ≈ 69.09
        /// miles, then × 1.609344 ≈ 111.19 km.
        /// </summary>
        public static double Distance(double lat1, double lon1, double lat2, double lon2, CoreEnumerations.DistanceUnit unit)
        {
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            // Floating-point rounding can push the cosine just outside [-1, 1], for example for
            // two identical points, and Math.Acos would then return NaN; the clamp makes that case
            // come out as 0.
            dist = Math.Acos(Math.Max(-1.0, Math.Min(1.0, dist)));
            dist = rad2deg(dist);
            // Converts the central angle in degrees to statute miles, the base value every unit
            // branch below scales from.
            dist = dist * 60 * 1.1515;

            if (unit == CoreEnumerations.DistanceUnit.Kilometer)
            {
                dist = dist * 1.609344;
            }
            else if (unit == CoreEnumerations.DistanceUnit.Meter)
            {
                dist = dist * 1.609344 * 1000.0;
            }
            else
            {
                // Any unit other than Kilometer or Meter lands here and gets the miles value
                // scaled by 0.8684.
                dist = dist * 0.8684;
            }

            return dist;
        }
        #endregion

        #region Functions for deg2rad & rad2deg
        /// <summary>
        /// Math.Sin and Math.Cos take radians, so every coordinate goes through this first; 180
        /// becomes π.
        /// </summary>
        private static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }
        /// <summary>
        /// Inverse of deg2rad, used to turn the Math.Acos result back into degrees before the miles
        /// scaling.
        /// </summary>
        private static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }
        #endregion
        
        /// <summary>
        /// Returns version information for the currently executing version of the application
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationVersion()
        {
            // A failure is logged and then rethrown, so callers such as
            // GenerateAnalyticsProperties still see the exception.
            try
            {
                return AppInfo.VersionString;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static byte[] ConvertToByteArray(Stream stream)
        {
            try
            {
                // CopyTo reads from the stream's current position to its end, and the input stream
                // is not closed here, so disposing it stays with the caller.
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool IsInternetAvailable(bool displayMessage = true)
        {
            try
            {
                bool isInternetAvailable = false;

                // Only NetworkAccess.Internet counts as online; ConstrainedInternet, Local, None
                // and Unknown all give false and can trigger the dialog.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    isInternetAvailable = true;
                }

                if (!isInternetAvailable)
                {
                    //Display General Error message
                    if (displayMessage)
                    {
                        // The dialog appears only when displayMessage is true, so background
                        // checks can pass false and just read the result.
                        CoreMessageDialog.Show(AppResources.MSG_NetworkUnavailable, AppResources.MSG_NetworkUnavailable_Title, "OK");
                    }
                    //End of Display General Error message
                }

                return isInternetAvailable;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same check as IsInternetAvailable, but the dialog is awaited, so the returned task
        /// completes only after ShowAsync finishes.
        /// </summary>
        public static async Task<bool> IsInternetAvailableAsync(bool displayMessage = true)
        {
            try
            {
                bool isInternetAvailable = false;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    isInternetAvailable = true;
                }

                if (!isInternetAvailable)
                {
                    //Display General Error message
                    if (displayMessage)
                    {
                        await CoreMessageDialog.ShowAsync(AppResources.MSG_NetworkUnavailable, AppResources.MSG_NetworkUnavailable_Title, "OK");
                    }
                    //End of Display General Error message
                }

                return isInternetAvailable;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static decimal ToDecimal(string value, int? decimalPlaces = null)
        {
            try
            {
                decimal result;

                // A null value makes Trim throw, and the outer catch turns that into zero, the
                // same result as an empty or whitespace-only string.
                if (value.Trim() == string.Empty)
                {
                    return decimal.Zero;
                }

                // The current culture is tried first, and the invariant culture only if that
                // throws; input such as "abc" fails both and the outer catch returns zero.
                try // to parse using the value
                {
                    result = decimal.Parse(value, NumberStyles.Number, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    result = decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
                }

                // Rounding goes through the decimal overload below, so "2.345" with 2 places
                // becomes 2.35 in a culture that uses '.' as the decimal separator.
                if (decimalPlaces != null)
                {
                    result = ToDecimal(result, decimalPlaces.Value);
                }

                return result;
            }
            catch
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Midpoints round away from zero rather than to even: 2.5 with 0 decimals gives 3, and
        /// -2.5 gives -3. Decimals outside 0–28 make Math.Round throw ArgumentOutOfRangeException.
        /// </summary>
        public static decimal ToDecimal(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Cuts digits beyond the given places by truncating toward zero: 3.14159 with 2 gives a
        /// factor of 100, 314.159 truncates to 314, and the result is 3.14, while -1.239 gives
        /// -1.23. There is no catch here, so a very large value times the factor can overflow
        /// decimal and throw.
        /// </summary>
        public static decimal ToDecimalFloor(decimal value, decimal decimals)
        {
            decimal result = 0;
            // A place count of zero or less truncates to a whole number.
            if (decimals > 0)
            {
                decimal factor = (decimal)Math.Pow(10, (double)decimals);
                result = (Math.Truncate(value * factor)) / factor;
            }
            else
            {
                result = Math.Truncate(value);
            }
            return result;
        }

        /// <summary>
        /// Uses the same current-then-invariant culture order as ToDecimal. NumberStyles.Number
        /// allows group separators and a decimal point, so "12.0" parses to 12. "12.5" or an
        /// out-of-range number fails both attempts and yields 0, and null input also yields 0.
        /// </summary>
        public static int ToInt(string value)
        {
            try
            {
                if (value.Trim() == string.Empty)
                {
                    return 0;
                }

                try
                {
                    return int.Parse(value, NumberStyles.Number, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    return int.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                return 0;
            }
        }

        public static string RemoveWhiteSpaces(string value)
        {
            try
            {
                // Removes every run of whitespace, including tabs and line breaks, so "a b\tc"
                // becomes "abc". A null value makes Regex.Replace throw, and the catch hands that
                // null back unchanged.
                return Regex.Replace(value, @"\s+", "");
            }
            catch
            {
                return value;
            }
        }
        
        public static async Task<Location> GetCurrentLocation()
        {
            try
            {
                // Medium accuracy is requested. When no fix is available the call can return null,
                // which is passed straight to the caller.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                var location = await Geolocation.GetLocationAsync(request);

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                }

                return location;
            }
            catch (FeatureNotSupportedException)
            {
                return null;
            }
            catch (FeatureNotEnabledException)
            {
                return null;
            }
            catch (PermissionException)
            {
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static string GetDeviceUniqueId()
        {
            try
            {
                return CrossDeviceInfo.Current.Id;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static string GetBatteryEnergySaverStatus()
        {
            try
            {
                // Returns the enum name, such as On or Off; any exception while reading the status
                // becomes the text "N/A".
                var powerSaverStatus = Battery.EnergySaverStatus;

                return powerSaverStatus.ToString();
            }
            catch (Exception)
            {
                return "N/A";
            }
        }

        public static Dictionary<string, string> GenerateAnalyticsProperties()
        {
            // This empty dictionary stays the result if either lookup throws. The initializer
            // below assigns only after both entries are built, so the result is never partly
            // filled.
            var result = new Dictionary<string, string>();

            try
            {
                result = new Dictionary<string, string>()
                {
                    { "DeviceUniqueID", Functions.GetDeviceUniqueId() },
                    { "AssemblyVersion",  Functions.GetApplicationVersion() }
                };
            }
            catch (Exception)
            {
            }

            return result;
        }
        
        public static void Analytics_TrackEvent(string eventName, Dictionary<string, string> additionalProperties = null)
        {
            try
            {
                // Extra properties are merged after the base ones. A duplicate key such as
                // "DeviceUniqueID" makes Dictionary.Add throw, and the empty catch then drops the
                // whole event untracked. Failures inside Analytics.TrackEvent are swallowed the
                // same way.
                var properties = GenerateAnalyticsProperties();

                if (additionalProperties != null && additionalProperties.Count() > 0)
                {
                    foreach (KeyValuePair<string, string> property in additionalProperties)
                    {
                        properties.Add(property.Key, property.Value);
                    }
                }

                Analytics.TrackEvent(eventName, properties);
            }
            catch (Exception)
            {
            }
        }

        #region Date and Time Sources

        /// <summary>
        /// Builds the inclusive range and returns it newest first: minYear 2019 and maxYear 2021
        /// give [2021, 2020, 2019]. When minYear exceeds maxYear the loop never runs and the list
        /// is empty.
        /// </summary>
        public static List<int> GetYearsSource(int minYear, int maxYear)
        {
            try
            {
                List<int> result = new List<int>();

                for (int year = minYear; year <= maxYear; year++)
                {
                    result.Add(year);
                }

                return result.OrderByDescending(x => x).ToList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static List<Month> GetMonthsSource()
        {
            try
            {
                // MonthGenitiveNames has 13 entries, and only the first 12 are mapped to IDs 1–12.
                // These genitive forms can differ from the standalone month names in some
                // languages.
                var source = CultureInfo.CurrentCulture.DateTimeFormat.MonthGenitiveNames;

                return new List<Month>()
                {
                    new Month(){ ID = 1, Description = source[0] },
                    new Month(){ ID = 2, Description = source[1] },
                    new Month(){ ID = 3, Description = source[2] },
                    new Month(){ ID = 4, Description = source[3] },
                    new Month(){ ID = 5, Description = source[4] },
                    new Month(){ ID = 6, Description = source[5] },
                    new Month(){ ID = 7, Description = source[6] },
                    new Month(){ ID = 8, Description = source[7] },
                    new Month(){ ID = 9, Description = source[8] },
                    new Month(){ ID = 10, Description = source[9] },
                    new Month(){ ID = 11, Description = source[10] },
                    new Month(){ ID = 12, Description = source[11] }
                };
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns 1 up to the number of days in the month. With year null, February gives 29
        /// entries. A month outside 1–12 makes DateTime.DaysInMonth throw
        /// ArgumentOutOfRangeException, which is logged and rethrown.
        /// </summary>
        public static List<int> GetDaysSource(int month, int? year)
        {
            try
            {
                List<int> result = new List<int>();

                //Default the year to a leap year to accommodate February days
                if (year == null)
                {
                    year = 2020;
                }

                int days = DateTime.DaysInMonth(year.Value, month);

                for (int day = 1; day <= days; day++)
                {
                    result.Add(day);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion
        
        #region Permissions
        /// <summary>
        /// Runs check, then an optional explanation, then the request. A status that is already
        /// Granted returns at once without any prompt. Any exception is passed to
        /// ExceptionHandler.HandleException and reported as PermissionStatus.Unknown.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                if (status == PermissionStatus.Granted)
                {
                    return status;
                }

                // On iOS a Denied status is returned after the settings dialog, without calling
                // RequestAsync.
                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // Prompt the user to turn on in settings
                    // On iOS once a permission has been denied it may not be requested again from the application
                    await CoreMessageDialog.ShowAsync(Translator.Translate("CameraPermissionDenied"), Translator.Translate("CameraPermission"), "OK");
                    return status;
                }

                // ShouldShowRationale only decides whether the explanation dialog comes before the
                // system request; the request runs in both cases.
                if (Permissions.ShouldShowRationale<Permissions.Camera>())
                {
                    // Prompt the user with additional information as to why the permission is needed
                    await CoreMessageDialog.ShowAsync(Translator.Translate("CameraPermissionPrompt"), Translator.Translate("CameraPermission"), "OK");
                }

                status = await Permissions.RequestAsync<Permissions.Camera>();
                return status;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return PermissionStatus.Unknown;
            }
        }

        /// <summary>
        /// Same flow as CheckAndRequestCameraPermission (granted shortcut, iOS denial dialog,
        /// rationale, request), applied to Permissions.StorageRead with its own translated texts.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
        {
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                if (status == PermissionStatus.Granted)
                {
                    return status;
                }

                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // Prompt the user to turn on in settings
                    // On iOS once a permission has been denied it may not be requested again from the application
                    await CoreMessageDialog.ShowAsync(Translator.Translate("StorageReadPermissionDenied"), Translator.Translate("StorageReadPermission"), "OK");
                    return status;
                }

                if (Permissions.ShouldShowRationale<Permissions.StorageRead>())
                {
                    // Prompt the user with additional information as to why the permission is needed
                    await CoreMessageDialog.ShowAsync(Translator.Translate("StorageReadPermissionPrompt"), Translator.Translate("StorageReadPermission"), "OK");
                }

                status = await Permissions.RequestAsync<Permissions.StorageRead>();
                return status;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return PermissionStatus.Unknown;
            }
        }

        /// <summary>
        /// Same flow as CheckAndRequestCameraPermission, applied to Permissions.ContactsWrite with
        /// the contact texts.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestContactWritePermission()
        {
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.ContactsWrite>();

                if (status == PermissionStatus.Granted)
                {
                    return status;
                }

                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // Prompt the user to turn on in settings
                    // On iOS once a permission has been denied it may not be requested again from the application
                    await CoreMessageDialog.ShowAsync(Translator.Translate("ContactPermissionDenied"), Translator.Translate("ContactPermission"), "OK");
                    return status;
                }

                if (Permissions.ShouldShowRationale<Permissions.ContactsWrite>())
                {
                    // Prompt the user with additional information as to why the permission is needed
                    await CoreMessageDialog.ShowAsync(Translator.Translate("ContactPermissionPrompt"), Translator.Translate("ContactPermission"), "OK");
                }

                status = await Permissions.RequestAsync<Permissions.ContactsWrite>();
                return status;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return PermissionStatus.Unknown;
            }
        }
        #endregion

        /// <summary>
        /// Entries whose EmptyIfNull result is empty are skipped, and the delimiter goes only
        /// between parts that were kept: Concat("-", "a", "", "b") gives "a-b". A null args array
        /// makes foreach throw, which is logged and rethrown.
        /// </summary>
        public static string Concat(string delimiter, params string[] args)
        {
            try
            {
                string result = string.Empty;

                foreach (string arg in args)
                {
                    if (arg.EmptyIfNull().Length > 0)
                    {
                        if (result.Length > 0)
                        {
                            result += delimiter;
                        }

                        result += arg;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #region Camera, Media and Media Management

        /// <summary>
        /// The Obsolete error flag makes any call to this method fail to compile. It returns null
        /// when the camera is missing, photo capture is unsupported, permission is not granted, or
        /// capture yields no file or stream. Otherwise it returns an Image Media named with a new
        /// GUID and "jpg". Any exception is handled and also gives null.
        /// </summary>
        [Obsolete("Use MediaFunctions.TakePhotoAsync_V2 instead", true)]
        public static async Task<Media> TakePhotoAsync(CameraDevice defaultCamera, bool allowCropping = false)
        {
            try
            {
                if ((!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported))
                {
                    return null;
                }

                if (await Functions.CheckAndRequestCameraPermission() != PermissionStatus.Granted)
                {
                    return null;
                }

                string fileExtension = "jpg";
                string fileName = $"{Guid.NewGuid().ToString()}.{fileExtension}";

                // PhotoSize.MaxWidthHeight with MaxWidthHeight 1000 asks the media plugin to limit
                // the photo's longer side to 1000 pixels.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Zentador Pictures",
                    Name = fileName,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1000,
                    AllowCropping = allowCropping,
                    DefaultCamera = defaultCamera,
                    RotateImage = false
                });

                if (file == null)
                    return null;

                var data = file.GetStream();

                if (data == null)
                    return null;

                byte[] value = Functions.ConvertToByteArray(data);

                var media = new Media(0, value, DateTime.Now, null, null, fileName, fileExtension,
                    SystemMediaType.Image);

                // The MediaFile is disposed only after its stream has been copied into the byte
                // array, since the Media object holds just those bytes.
                file.Dispose();

                return media;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Also fails to compile at any call site. It follows the photo flow but checks
        /// IsTakeVideoSupported and returns a Video Media named with a new GUID and "mp4".
        /// </summary>
        [Obsolete("Use MediaFunctions.TakeVideoAsync instead", true)]
        public static async Task<Media> TakeVideoAsync(CameraDevice defaultCamera, bool allowCropping = false)
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                {
                    return null;
                }

                if (await Functions.CheckAndRequestCameraPermission() != PermissionStatus.Granted)
                {
                    return null;
                }

                string fileExtension = "mp4";
                string fileName = $"{Guid.NewGuid().ToString()}.{fileExtension}";

                // DesiredSize and CompressionQuality are handed to the media plugin to limit the
                // recording. The result then goes through the same null checks and byte copy as
                // the photo path.
                var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    Directory = "Zentador Videos",
                    Name = fileName,
                    AllowCropping = allowCropping,
                    DefaultCamera = defaultCamera,
                    DesiredSize = 10000000, // 10MB,
                    CompressionQuality = 20,
                    RotateImage = false
                });

                if (file == null)
                    return null;

                var data = file.GetStream();

                if (data == null)
                    return null;

                byte[] value = Functions.ConvertToByteArray(data);

                var media = new Media(0, value, DateTime.Now, null, null, fileName, fileExtension,
                    SystemMediaType.Video);

                file.Dispose();

                return media;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }
        #endregion

        #region Extra device actions
        /// <summary>
        /// Every exception, including a null or blank number and a device without a dialer, goes to
        /// ExceptionHandler.HandleException, so this method does not throw.
        /// </summary>
        public static void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
                ExceptionHandler.HandleException(anEx);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                ExceptionHandler.HandleException(ex);
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens the device email composer with the given fields. An unsupported feature or any
        /// other failure goes to HandleException instead of reaching the caller.
        /// </summary>
        public static async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                ExceptionHandler.HandleException(fbsEx);
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Unlike PlacePhoneCall and SendEmail, a failure here is logged and then rethrown to the
        /// caller.
        /// </summary>
        public static async Task OpenMapAsync(double latitude, double longitude)
        {
            try
            {
                await Map.OpenAsync(new Location(latitude, longitude));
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
