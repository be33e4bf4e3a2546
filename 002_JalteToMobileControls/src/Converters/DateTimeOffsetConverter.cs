using System;
using System.Globalization;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls.Converters
{
    /// <summary>
    /// Date (and time) as text; the converter parameter chooses the format
    /// </summary>
    public class DateTimeOffsetConverter : IValueConverter
    {
        #region Formats
        /// <summary>
        /// No parameter: the date only
        /// </summary>
        public const string DateFormat = "dd MMM yyyy";

        /// <summary>
        /// Parameter "1": the date and time of a transaction
        /// </summary>
        public const string TransactionDateFormat = "dd MMM yyyy HH:mm";
        #endregion

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (!(value is DateTimeOffset dateTimeOffset))
                {
                    return value;
                }

                string format = DateFormat;

                switch (parameter?.ToString())
                {
                    case "1":
                        format = TransactionDateFormat;
                        break;
                }

                return dateTimeOffset.ToLocalTime().ToString(format, culture);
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
