/*
 * Exposes the stored loyalty member GUID, encrypted with a fixed key, as the value shown as the
 * profile QR code.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;

namespace GaltaDor.ViewModels
{
    public class ProfileQrCodeViewModel : ViewModelBase
    {
        public string QrCodeValue
        {
            get
            {
                // An empty GUID yields null, and a new encrypted value is computed on every read.
                if (App.SettingsService.LoyaltyMemberGUID.Length > 0)
                {
                    
                    return Encryption_V2.Encrypt(App.SettingsService.LoyaltyMemberGUID, Definitions.LoyaltyMemberQrCodeEncryptionKey);

                }

                return null;

            }
        }

        public ProfileQrCodeViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        

        
    }
}
