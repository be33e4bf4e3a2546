/*
 * Turns presence into a bool for bindings: any non-null value gives true, including zero, empty
 * text or false itself. It converts one way only, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls.Converters
{
    /// <summary>
    /// True when there is a value
    /// </summary>
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return value != null;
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
