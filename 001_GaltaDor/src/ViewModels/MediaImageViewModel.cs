using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class MediaImageViewModel : ViewModelBase
    {
        #region Private Variables

        private Media _media;

        #endregion

        #region Dependency Injection

        //dependency injections go here
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Media.
        /// </summary>
        public Media Media
        {
            get { return _media; }
            set
            {
                _media = value;
                OnPropertyChanged(nameof(Media));
            }
        }

        #endregion

        #region Commands

        #endregion
        #region Constructor

        public MediaImageViewModel(INavigationService navigationService) :
                               base(navigationService)
        {
        }
        #endregion

        #region View Model

        /// <summary>
        /// Use this method to load the data model and bind the actual view on load.
        /// </summary>
        /// <param name="navigationData">
        /// An object used for passing data when navigating to this view, e.g. Newly selected Media.
        /// </param>
        /// <returns></returns>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                if (navigationData is Media media)
                {
                    Media = media;
                }

                await base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion
    }
}
