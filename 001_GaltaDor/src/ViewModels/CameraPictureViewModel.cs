/*
 * Holds one CameraPicture for the page. InitializeAsync takes it from the navigation data or
 * starts a new one, the take-picture command fills its bytes from the camera, and the accept
 * command returns it to the previous page. IsBusy guards both commands, so a second tap while one
 * is running is ignored.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GaltaDor.Models;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    /// <summary>
    /// Takes a picture with an optional comment; Accept goes back with the CameraPicture, Discard
    /// goes back without it.
    /// </summary>
    public class CameraPictureViewModel : ViewModelBase
    {
        #region Private Variables

        private CameraPicture _cameraPicture;

        #endregion

        #region Properties

        public CameraPicture CameraPicture
        {
            get { return _cameraPicture; }
            set
            {
                _cameraPicture = value;
                OnPropertyChanged(nameof(CameraPicture));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of these properties creates a new Command, so a binding gets a fresh instance
        /// every time it reads them.
        /// </summary>
        public ICommand CommandTakePicture => new Command(async () => await TakePictureAsync());

        public ICommand CommandAccept => new Command(async () => await AcceptAsync());

        #endregion

        #region Constructor

        public CameraPictureViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        #endregion

        #region View Model

        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // Navigation data that is not a CameraPicture, null included, gives an empty
                // picture, so CameraPicture is never null after initialization.
                CameraPicture = navigationData as CameraPicture ?? new CameraPicture();

                return base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion

        #region Private Methods

        private async Task TakePictureAsync()
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;

                Media media = await MediaFunctions.TakePhotoAsync_V2(App.SettingsService.LoyaltyMemberID, 1000, 80);

                // A null result leaves the earlier bytes in place, so an empty capture does not
                // erase a picture already taken.
                if (media != null)
                {
                    CameraPicture.PictureBytes = media.MediaBytes;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task AcceptAsync()
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;

                await GoBackAsync(CameraPicture);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
