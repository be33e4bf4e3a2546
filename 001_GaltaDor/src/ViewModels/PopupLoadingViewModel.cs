/*
 * Backs a loading popup that shows a text and can cancel the work it waits on. The caller passes a
 * PopupLoadingViewModelParameter as navigation data, carrying the text and the
 * CancellationTokenSource shared with that work. Cancel, reached from the cancel command or the
 * hardware back button, signals the token and closes the popup. Close dismisses the popup without
 * cancelling, and SetLoadingText updates the shown text.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GaltaDor.Services;
using GaltaDor.Views;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class PopupLoadingViewModel : ViewModelBase
    {
        private CancellationTokenSource _cancellationTokenSource;
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return _cancellationTokenSource;
            }
            set
            {
                _cancellationTokenSource = value;
                OnPropertyChanged(nameof(CancellationTokenSource));
            }
        }

        private string _loadingText;
        public string LoadingText
        {
            get
            {
                return _loadingText;
            }
            set
            {
                _loadingText = value;
                OnPropertyChanged(nameof(LoadingText));
            }
        }

        public ICommand CommandCancel { get { return new Command(() => Cancel()); } }



        public PopupLoadingViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // Any other navigation data leaves the text and token unset, and then Cancel does
                // nothing.
                if (navigationData is PopupLoadingViewModelParameter param)
                {

                    LoadingText = param.LoadingText;
                    CancellationTokenSource = param.CancellationTokenSource;
                }
                return base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public override Task<bool> HardwareBackButtonPressedAsync()
        {
            try
            {
                Cancel();
                // The result is true whether or not Cancel found a token to signal.
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        private async void Cancel()
        {
            try
            {
                // Without a token, Cancel neither signals anything nor closes the popup.
                if (CancellationTokenSource == null)
                    return;

                // The token is signalled before navigating back, so the waiting work sees the
                // cancellation even if closing the popup throws.
                CancellationTokenSource.Cancel();
                await GoBackAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Close dismisses the popup without touching the token.
        /// </summary>
        public async void Close()
        {
            try
            {
                await GoBackAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public void SetLoadingText(string text)
        {
            try
            {
                LoadingText = text;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }

    /// <summary>
    /// Carries the popup's initial text and the token source to cancel; the popup only calls Cancel
    /// on the source and never creates or disposes it.
    /// </summary>
    public class PopupLoadingViewModelParameter
    {
        public CancellationTokenSource CancellationTokenSource { get; set; }
        public string LoadingText { get; set; }
    }
}
