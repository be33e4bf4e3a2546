/*
 * Adds a toast overload that reads the Accent and LabelColorInverted colors from the application
 * resources. It then forwards the text, duration, position and both colors to the five-argument
 * Toast overload.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using System;
using GaltaDor.ViewModels;
using Xamarin.Forms;

namespace GaltaDor.Services
{
    public class MessageDialog : CoreMessageDialog
    {
        /// <summary>
        /// System toast show method with default colors from resources.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="position">Position.</param>
        public static void Toast(string text, TimeSpan? duration = null, Acr.UserDialogs.ToastPosition position = Acr.UserDialogs.ToastPosition.Bottom)
        {
            try
            {
                // Both keys must exist in Application.Current.Resources and hold Color values, or
                // else the lookup or the cast throws.
                Color accentColor = (Color)Application.Current.Resources["Accent"];
                Color labelColorInverted = (Color)Application.Current.Resources["LabelColorInverted"];

                Toast(text, duration, position, accentColor, labelColorInverted);
            }
            catch (Exception ex)
            {
                // The failure is logged first and then thrown again, so the caller still receives
                // it.
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
