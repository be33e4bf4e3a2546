/*
 * Static helpers that show dialogs from any thread. Alerts, confirmations, action sheets and text
 * or date prompts run on the main thread through Device.InvokeOnMainThreadAsync, on the page
 * GetCurrentPage picks: the top modal page, or else the main page. The Show overloads post
 * ShowAsync with BeginInvokeOnMainThread and do not wait for it. Toasts and the loading indicator
 * go to UserDialogs.Instance, with Xamarin.Forms colours converted to System.Drawing colours. Each
 * public method logs and rethrows what its try block catches; null button texts fall back to
 * AppResources.
 */
#region using

using Acr.UserDialogs;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Services
{
    /// <summary>
    /// Alerts, confirmations, action sheets and prompts go through the page dialogs of the current
    /// page; toasts and the loading indicator through UserDialogs.
    /// </summary>
    public class CoreMessageDialog
    {
        #region Methods

        /// <summary>
        /// Called inside the main-thread callbacks below. Application.Current and its MainPage must
        /// already be set, because neither is checked for null.
        /// </summary>
        private static Page GetCurrentPage()
        {
            var mainPage = Application.Current.MainPage;

            // A modal page covers the main page, so the dialog belongs to the topmost one.
            return mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage;
        }

        public static void Show(string message, string title = null, string okText = null)
        {
            try
            {
                // The alert is posted and the method returns at once. An exception inside the
                // async lambda cannot reach the outer catch, so it is only logged here and never
                // reaches the caller.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await ShowAsync(message, title, okText);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.LogException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static void Show(List<string> messages, string title, string okText)
        {
            try
            {
                // Each message becomes its own line of a single alert, and an empty list gives an
                // empty message. A null list makes string.Join throw, which the catch logs and
                // rethrows.
                Show(string.Join(Environment.NewLine, messages), title, okText);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static Task ShowAsync(string message, string title = null, string okText = null)
        {
            try
            {
                // For the Task-returning methods, the catch only sees failures before the task is
                // handed back. A dialog that faults later faults the returned task, and the
                // awaiting caller gets that unlogged.
                return Device.InvokeOnMainThreadAsync(() => GetCurrentPage().DisplayAlert(title, message, okText ?? AppResources.Ok));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static Task<bool> ConfirmAsync(string message, string title = null, string okText = null)
        {
            try
            {
                // The task gives true for the accept button (okText or AppResources.Ok) and false
                // for AppResources.Cancel.
                return Device.InvokeOnMainThreadAsync(() => GetCurrentPage().DisplayAlert(title, message, okText ?? AppResources.Ok, AppResources.Cancel));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons)
        {
            try
            {
                // The task gives the text of the pressed button, including cancel or destructive,
                // so callers compare against the strings they passed in.
                return Device.InvokeOnMainThreadAsync(() => GetCurrentPage().DisplayActionSheet(title, cancel, destructive, buttons));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static Task<string> PromptStringAsync(string message, string title, string okText, string cancelText, string text, InputType inputType)
        {
            try
            {
                Keyboard keyboard;

                // Maps the UserDialogs input type to a Xamarin.Forms keyboard. Name capitalizes
                // each word, while Password and Default both fall to Keyboard.Default.
                switch (inputType)
                {
                    case InputType.Email:
                        keyboard = Keyboard.Email;
                        break;
                    case InputType.Phone:
                        keyboard = Keyboard.Telephone;
                        break;
                    case InputType.Name:
                        keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
                        break;
                    default:
                        keyboard = Keyboard.Default;
                        break;
                }

                // DisplayPromptAsync gives null when cancelled.
                return Device.InvokeOnMainThreadAsync(() => GetCurrentPage().DisplayPromptAsync(title, message, okText ?? AppResources.Ok,
                    cancelText ?? AppResources.Cancel, keyboard: keyboard, initialValue: text ?? string.Empty));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static async Task<DateTime?> PromptDateAsync(string title, DateTime? selected)
        {
            try
            {
                // The prompt starts with the selected date formatted as two-digit day, abbreviated
                // month name and four-digit year. The answer is read with DateTime.TryParse under
                // the current culture. Cancelling (null) and text that does not parse both end as
                // null, so callers cannot tell them apart.
                var text = await Device.InvokeOnMainThreadAsync(() => GetCurrentPage().DisplayPromptAsync(title, AppResources.SelectDate,
                    AppResources.Ok, AppResources.Cancel, initialValue: selected?.ToString("dd MMM yyyy") ?? string.Empty));

                if (text != null && DateTime.TryParse(text, out DateTime date))
                {
                    return date;
                }

                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static void Toast(string text, TimeSpan? duration, ToastPosition position, Color background, Color foreground)
        {
            try
            {
                // A null duration falls back to ToastConfig.DefaultDuration.
                UserDialogs.Instance.Toast(new ToastConfig(text)
                {
                    Duration = duration ?? ToastConfig.DefaultDuration,
                    Position = position,
                    BackgroundColor = ToSystemColor(background),
                    MessageTextColor = ToSystemColor(foreground)
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        private static System.Drawing.Color ToSystemColor(Color color)
        {
            // Xamarin.Forms channels are doubles from 0 to 1, and System.Drawing takes 0 to 255.
            // The cast truncates, so 0.5 becomes 127, not 128. Color.Default has components of -1,
            // which give -255; FromArgb rejects that with an ArgumentException, which Toast logs
            // and rethrows.
            return System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }

        public static void ShowLoading(string title)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(title);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public static void HideLoading()
        {
            try
            {
                UserDialogs.Instance.HideLoading();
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
