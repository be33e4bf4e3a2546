/*
 * Base popup page bound to a ViewModelBase in the same way as ContentPageBase. The popup hides the
 * Shell navigation and tab bars and is set to close on background taps. Both the back button and a
 * background tap are routed to the view model's HardwareBackButtonPressedAsync instead of letting
 * the plugin close the popup. Appearing and disappearing are forwarded to the view model before
 * the base handlers run.
 */
#region using

using JalteTo.Mobile.Core.Exceptions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Base
{
    public class PopupPageBase : PopupPage
    {
        #region Properties

        public ViewModelBase ViewModelBase
        {
            get
            {
                return BindingContext as ViewModelBase;
            }
        }

        #endregion

        #region Constructors

        public PopupPageBase()
        {
            try
            {
                // With this on and a view model bound, background taps are handed to the view
                // model; see OnBackgroundClicked.
                CloseWhenBackgroundIsClicked = true;

                Shell.SetNavBarIsVisible(this, false);
                Shell.SetTabBarIsVisible(this, false);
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
                // As on ContentPageBase: the view model's back handling decides (the loading popup cancels).
                if (ViewModelBase != null)
                {
                    _ = ViewModelBase.HardwareBackButtonPressedAsync();

                    return true;
                }

                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // As on the content page, a failure still counts the press as handled.
                return true;
            }
        }

        protected override bool OnBackgroundClicked()
        {
            try
            {
                bool clickedPopupBackgroundArea = false;

                // Both conditions are needed: if background closing is off or no view model is
                // bound, the plugin's own handling decides.
                if (CloseWhenBackgroundIsClicked && ViewModelBase != null)
                {
                    _ = ViewModelBase.HardwareBackButtonPressedAsync();
                }
                else
                {
                    clickedPopupBackgroundArea = base.OnBackgroundClicked();
                }

                // Stays false after handing the tap to the view model, so the plugin does not pop
                // the popup itself and the view model's navigation does.
                return clickedPopupBackgroundArea;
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
