/*
 * Inverts a bool for bindings, and ConvertBack applies the same inversion so two-way bindings
 * round-trip. Any non-bool input, such as null or the text "true", converts to true.
 */
using System;
using System.Globalization;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls.Converters
{
    /// <summary>
    /// True becomes false and false (or no value) becomes true
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return !(value is bool boolValue && boolValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
