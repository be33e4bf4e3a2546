/*
 * Flattens any value's text onto one line for bindings; null stays null, and ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls.Converters
{
    /// <summary>
    /// The text on one line: line breaks become spaces
    /// </summary>
    public class TextRemoveLineBreakConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Order matters: replacing \r\n first turns "a\r\nb" into "a b", whereas replacing
                // \n or \r first would leave two spaces.
                return value?.ToString().Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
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
