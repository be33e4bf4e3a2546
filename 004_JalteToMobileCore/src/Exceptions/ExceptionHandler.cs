#region using

using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Exceptions
{
    /// <summary>
    /// LogException records an error; HandleException records it and tells the user. Neither throws,
    /// and both may be called off the UI thread.
    /// </summary>
    public static class ExceptionHandler
    {
        #region Fields

        private static readonly List<ExceptionLog> _exceptionLogs = new List<ExceptionLog>();

        #endregion

        #region Properties

        /// <summary>
        /// The records kept on the device; none of them is synced, as no route takes them.
        /// </summary>
        public static IReadOnlyList<ExceptionLog> ExceptionLogs
        {
            get
            {
                lock (_exceptionLogs)
                {
                    return _exceptionLogs.ToArray();
                }
            }
        }

        #endregion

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

                // The record asks the running BaseApp for the user; before the app exists it cannot
                // be made, and the error is only written to the debug output above.
                var exceptionLog = new ExceptionLog()
                {
                    Message = ex?.Message,
                    StackTrace = ex?.StackTrace,
                    ExtraInfo = ex?.InnerException?.ToString(),
                    ExceptionType = ex?.GetType().FullName,
                    LogDate = DateTimeOffset.Now,
                    IsSynced = false
                };

                lock (_exceptionLogs)
                {
                    _exceptionLogs.Add(exceptionLog);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
