/*
 * Keeps the search entry's focus in step with ContactViewModel while the page is on screen,
 * focusing it when the model reports IsSearchVisible and unfocusing it otherwise, with every
 * step's exceptions passed to ExceptionHandler.
 */
using System;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using GaltaDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactView : ContentPageBase
    {
        public ContactView()
        {
            try
            {
                // A layout failure is handled rather than thrown, so construction still completes.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #region Override Methods

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Subscribing here and unsubscribing in OnDisappearing keeps the listener alive
                // only while the page is visible.
                MessagingCenter.Subscribe<ContactViewModel>(this, "ContactViewModel_FocusUnfocusSearch", (vm) =>
                {
                    if (vm.IsSearchVisible)
                    {
                        // Focus changes are marshalled to the main thread because the message may
                        // arrive on another thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            txtSearch.Focus();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            txtSearch.Unfocus();
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // The sender type and message name must match the Subscribe call, or the old
                // handler remains and fires again beside the next one.
                MessagingCenter.Unsubscribe<ContactViewModel>(this, "ContactViewModel_FocusUnfocusSearch");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion
    }
}
