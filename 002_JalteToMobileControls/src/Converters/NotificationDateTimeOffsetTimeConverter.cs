/*
 * Formats a DateTimeOffset for a notification list in the device's local time. It shows hours and
 * minutes or the full date depending on whether the local date is today; other values pass through
 * unchanged, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls.Converters
{
    /// <summary>
    /// Notification time in short: the time when it is today, the date otherwise
    /// </summary>
    public class NotificationDateTimeOffsetTimeConverter : IValueConverter
    {
        #region Formats
        public const string TimeFormat = "HH:mm";

        public const string DateFormat = "dd MMM yyyy";
        #endregion

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (!(value is DateTimeOffset dateTimeOffset))
                {
                    return value;
                }

                DateTimeOffset localDateTime = dateTimeOffset.ToLocalTime();

                // Today is the device's local calendar day: 23:30 yesterday shows as a date such
                // as 04 Mar 2024 style text, while 00:10 today shows as 00:10.
                if (localDateTime.Date == DateTime.Today)
                {
                    return localDateTime.ToString(TimeFormat, culture);
                }

                return localDateTime.ToString(DateFormat, culture);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
