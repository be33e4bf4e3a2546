/*
 * Base content page tied to the ViewModelBase found in its BindingContext. Appearing and
 * disappearing are forwarded to the view model before the base handlers run. The hardware back
 * button goes to the view model's HardwareBackButtonPressedAsync instead of default navigation. On
 * iOS the page keeps its content inside the safe area. ConfirmQuit shows a back-again-to-exit
 * message and sets ConfirmedQuit once it is dismissed.
 */
#region using

using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

#endregion

namespace JalteTo.Mobile.Core.Base
{
    public class ContentPageBase : ContentPage
    {
        #region Properties

        public ViewModelBase ViewModelBase
        {
            get
            {
                // Null when no binding context is set or it is of another type; the methods below
                // then skip the view model.
                return BindingContext as ViewModelBase;
            }
        }

        public bool ConfirmedQuit { get; set; }

        #endregion

        #region Constructors

        public ContentPageBase()
        {
            try
            {
                On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        #region Methods

        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (ViewModelBase != null)
                {
                    // The task is discarded and the press reported as handled at once, so the page
                    // itself is not popped; any navigation comes from the view model.
                    _ = ViewModelBase.HardwareBackButtonPressedAsync();

                    return true;
                }
                else
                {
                    // Without a view model the platform's default back handling applies.
                    return base.OnBackButtonPressed();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // Returning true after a failure also suppresses the default back handling.
                return true;
            }
        }

        public virtual async void ConfirmQuit()
        {
            try
            {
                await CoreMessageDialog.ShowAsync(AppResources.MSG_BackAgainToExit, AppResources.MSG_BackAgainToExit_Title, "OK");

                // Set only after the dialog task completes without throwing.
                ConfirmedQuit = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                if (ViewModelBase != null)
                {
                    ViewModelBase.OnViewAppearing();
                }

                // The view model hears about appearing before the base page raises its own
                // Appearing.
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                if (ViewModelBase != null)
                {
                    ViewModelBase.OnViewDisappearing();
                }

                base.OnDisappearing();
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
