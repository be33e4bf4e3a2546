/*
 * Drives a barcode scanning screen and hands the scanned text back to the page that opened it. The
 * caller may pass a list of accepted formats as navigation data; an empty list accepts every
 * format. OnDetected receives each decoded ZXing result. It ignores results while busy or of an
 * unaccepted format, and otherwise vibrates and returns the text through GoBackAsync.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace GaltaDor.ViewModels
{
    public class BarcodeReaderViewModel : ViewModelBase
    {
        #region COMMANDS

        public ICommand CommandSimulateBarcode =>
            new Command(() => SimulateBarcode());
        
        #endregion
        
        #region PRIVATE PROPERTIES

        /// <summary>
        /// An empty list means no format filter.
        /// </summary>
        private List<BarcodeFormat> _possibleFormats;

        #endregion
        
        #region PUBLIC PROPERTIES

        public List<BarcodeFormat> PossibleFormats
        {
            get => _possibleFormats;
            set 
            {
                _possibleFormats = value;
                OnPropertyChanged(nameof(PossibleFormats));
            }
        }

        #endregion

        #region CONSTRUCTORS

        public BarcodeReaderViewModel(INavigationService navigationService) : base(navigationService)
        {
            try
            {
                // Starts empty, so every format is accepted unless InitializeAsync supplies a
                // list.
                PossibleFormats = new List<BarcodeFormat>();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion
        
        #region INHERITED METHODS

        public override System.Threading.Tasks.Task InitializeAsync(object navigationData)
        {
            try
            {
                if (navigationData is List<BarcodeFormat> formats)
                {
                    PossibleFormats = formats;
                }

                return base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion
        
        #region HELPER METHODS

        public async void OnDetected(Result result)
        {
            // Null results and detections made while busy are dropped without any feedback.
            if (IsBusy || result == null)
                return;

            // Example: with only QR_CODE allowed, an EAN_13 scan is ignored without vibration or
            // navigation.
            if (PossibleFormats is { Count: > 0 } && !PossibleFormats.Contains(result.BarcodeFormat))
            {
                return;
            }
            
            try
            {
                IsLoading = true;
                // Vibrates for 500 ms to confirm the scan before leaving.
                Vibration.Vibrate(500);
                await GoBackAsync(result.Text);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }
        
        /// <summary>
        /// Returns a fixed code through the same GoBackAsync path as a real scan. It skips the
        /// format filter and the vibration, and it does not touch IsLoading.
        /// </summary>
        private async void SimulateBarcode()
        {
            if (IsBusy)
                return;
            try
            {
                var qrCode = "K270187410010D";

                await GoBackAsync(qrCode);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion
    }
}
