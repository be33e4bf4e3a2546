/*
 * Keeps a contact passed in as navigation data and saves it when the save command runs. The save
 * stores it locally, asks for contact-write permission, copies it to the phone's address book if
 * allowed, shows a toast with the result, and then navigates back. BusinessCard is set only if
 * InitializeAsync receives a Contact.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using Plugin.Media;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GaltaDor.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Contact = GaltaDor.Models.Contact;
using Plugin.Media.Abstractions;
using GaltaDor.Services;
using Rg.Plugins.Popup.Services;

namespace GaltaDor.ViewModels
{
    public class ContactDetailViewModel : ViewModelBase
    {
        private Contact _businessCard;
        public Contact BusinessCard
        {
            get { return _businessCard; }
            set
            {
                _businessCard = value;
                OnPropertyChanged(nameof(BusinessCard));
            }
        }
        /// <summary>
        /// Each read of this property builds a new Command around OnBusinessCardSave.
        /// </summary>
        public ICommand CommandSaveBusinessCard => new Command(() => OnBusinessCardSave());

        public ContactDetailViewModel(INavigationService navigationService) : base(navigationService) { }
        public async override Task InitializeAsync(object navigationData)
        {
            try
            {
                // Navigation data that is not a Contact is ignored, so BusinessCard keeps its
                // earlier value.
                if(navigationData is Contact businessCard)
                {
                    BusinessCard = businessCard;
                }
                await base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and its own catch is the only place its
        /// exceptions are handled.
        /// </summary>
        private async void OnBusinessCardSave()
        {
            if(IsBusy)
                return;
            try
            {
                IsLoading = true;
                // The local save runs before the permission check, so the contact is stored even
                // if permission is later refused.
                await ViewModelLocator.Resolve<IContactService>().InsertOrReplaceItemLocalAsync(BusinessCard, true);

                var status = await Functions.CheckAndRequestContactWritePermission();
                // Any status other than Granted skips the phone write with no toast, but the code
                // still navigates back.
                if (status == PermissionStatus.Granted)
                {
                    if (DependencyService.Get<IPhoneContactService>().SaveContactToPhone(BusinessCard))
                    {
                        MessageDialog.Toast(Translator.Translate("TOAST_ContactSaved"), null);
                    }
                    else
                    {
                        MessageDialog.Toast(Translator.Translate("TOAST_ContactFailed"), null);
                    }
                }
                
                await GoBackAsync();
            }
            catch (Exception ex)
            {
                // Failures are passed to the handler here, and the finally block clears IsLoading
                // on both success and error.
                ExceptionHandler.HandleException(ex);
            }
            finally { IsLoading = false;  }
        }

    }
}
