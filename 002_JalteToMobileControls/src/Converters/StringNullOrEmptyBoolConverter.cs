/*
 * Turns text presence into a bool for bindings. Values are read through ToString, so a non-string
 * such as the number 0 gives true, while null and empty text give false. ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls.Converters
{
    /// <summary>
    /// True when the text is neither null nor empty
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return !string.IsNullOrEmpty(value?.ToString());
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
