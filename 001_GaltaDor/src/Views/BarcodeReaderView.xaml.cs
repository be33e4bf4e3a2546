/*
 * Connects the page's scanner view to its BarcodeReaderViewModel. Each time the page appears, the
 * scanner takes the view model's barcode formats and starts scanning; it stops when the page
 * disappears. Each scan result is handed to the view model's OnDetected.
 */
using System;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using GaltaDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeReaderView : ContentPageBase
    {
        public BarcodeReaderView()
        {
            try
            {
                InitializeComponent();
                // Subscribed once in the constructor, so results keep reaching the same handler
                // across appear and disappear cycles.
                scannerView.OnScanResult += ScannerView_OnScanResult;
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

                if (BindingContext is BarcodeReaderViewModel viewModel)
                {
                    // Options are replaced on every appearance, so a change to PossibleFormats
                    // takes effect the next time the page appears. Without a
                    // BarcodeReaderViewModel, the existing options stay.
                    scannerView.Options = new MobileBarcodeScanningOptions { PossibleFormats = viewModel.PossibleFormats };
                }

                scannerView.IsScanning = true;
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
                scannerView.IsScanning = false;
                base.OnDisappearing();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        #region Events

        private void ScannerView_OnScanResult(ZXing.Result result)
        {
            // OnDetected runs on the main thread, whichever thread raised the result.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    (BindingContext as BarcodeReaderViewModel)?.OnDetected(result);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            });
        }

        #endregion
    }
}
