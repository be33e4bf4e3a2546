#region using

using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using System;
using System.Diagnostics;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Exceptions
{
    /// <summary>
    /// LogException writes an error to the debug output; HandleException writes it and tells the user. Neither throws,
    /// and both may be called off the UI thread.
    /// </summary>
    public static class ExceptionHandler
    {
        #region Methods

        public static void HandleException(this Exception ex)
        {
            LogException(ex);

            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await CoreMessageDialog.ShowAsync(AppResources.MSG_ErrorOccured, AppResources.Error, AppResources.Ok);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        public static void LogException(this Exception ex)
        {
            try
            {
                Debug.WriteLine(ex);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
