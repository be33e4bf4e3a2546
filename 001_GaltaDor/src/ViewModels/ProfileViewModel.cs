/*
 * Backs the member profile screen: it loads the loyalty member through the member service, shows
 * it for editing, and saves each change as soon as it is made. Pickers and modal pages (date,
 * country, city, email verification) hand their results back through InitializeAsync, which copies
 * the value onto LoyaltyMember and calls Save. Save validates, forces an OTP round trip whenever
 * the email differs from the OriginalLoyaltyMember snapshot, sends the update, and restores the
 * snapshot when validation fails or the service does not report success. HasProfileChanged keeps
 * GoBackAsync from leaving until SetLoyaltyMember clears it, and IsBusy keeps tap handlers from
 * overlapping.
 */
using JalteTo.Mobile.Controls;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Models.Base;
using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.Views;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class ProfileViewModel : ViewModelBase
    {

        #region Fields

        /// <summary>
        /// Set once in the constructor; GetProfile loads the profile through it and Save sends
        /// updates through it.
        /// </summary>
        private readonly ILoyaltyMemberService LoyaltyMemberService;
        private readonly IOTPService OTPService;
        private LoyaltyMember _loyaltyMember;

        private bool _hasProfileChanged;

        private bool _isGuestUser;

        #endregion

        #region Properties
        /// <summary>
        /// Only replacing the whole member raises a notification from this view model;
        /// InitializeAsync edits fields of the current instance in place.
        /// </summary>
        public LoyaltyMember LoyaltyMember
        {
            get => _loyaltyMember;
            set
            {
                _loyaltyMember = value;
                OnPropertyChanged(nameof(LoyaltyMember));
            }
        }

        public ICommand CommandSave => new Command(Save);

        public ICommand CommandCancel => new Command(Cancel);

        public ICommand CommandChangePassword => new Command(ChangePassword);

        /// <summary>
        /// Bound to the same Save as CommandSave, so a profile-changed event from the view saves
        /// immediately.
        /// </summary>
        public ICommand CommandProfileChanged => new Command(Save);

        public ICommand CommandProfilePictureTapped => new Command(OnProfilePictureTapped);

        public ICommand CommandGenderTapped => new Command(OnGenderTapped);

        public ICommand CommandAllowNotificationsTapped => new Command(OnAllowPushNotificationsTapped);

        public ICommand CommandDateOfBirthTapped => new Command(OnDateOfBirthTapped);

        public ICommand CommandSignOutTapped => new Command(OnSignOutTapped);

        public ICommand CommandChangePIN => new Command(OnChangePinTapped);

        public ICommand CommandChangeCountry => new Command(OnChangeCountryTapped);

        public ICommand CommandChangeCityLocation => new Command(OnChangeCityLocationTapped);

        public ICommand CommandCreateMyAccount => new Command(OnCreateMyAccountTapped);

        public ICommand CommandDeleteMyAccountTapped => new Command(OnDeleteMyAccountTapped);

        /// <summary>
        /// Set when a local edit is made and cleared only by SetLoyaltyMember, after a load, a
        /// successful save or a revert; GoBackAsync will not navigate while it is true.
        /// </summary>
        public bool HasProfileChanged
        {
            get => _hasProfileChanged;
            set
            {
                _hasProfileChanged = value;
                OnPropertyChanged(nameof(HasProfileChanged));
            }
        }

        /// <summary>
        /// Verification outcome delivered through InitializeAsync; Save reads it to skip a second
        /// verification of the same email and clears it in its finally block.
        /// </summary>
        public OTPResult OTPResult { get; set; }

        /// <summary>
        /// Snapshot taken in SetLoyaltyMember from the last accepted member; Save compares emails
        /// against it and restores it on failure, and a failed OTP result restores a clone of it.
        /// </summary>
        public LoyaltyMember OriginalLoyaltyMember { get; set; }

        public bool IsGuestUser 
        {
            get => _isGuestUser;
            set
            {
                _isGuestUser = value;
                OnPropertyChanged(nameof(IsGuestUser));
            }
        
        }

        #endregion

        #region Constructor and Methods

        /// <summary>
        /// GetProfile is async void and not awaited, so the constructor returns before the profile
        /// arrives; this try only sees synchronous exceptions, while load errors are handled inside
        /// GetProfile.
        /// </summary>
        public ProfileViewModel(INavigationService navigationService, ILoyaltyMemberService loyaltyMemberService)
            : base(navigationService)
        {
            try
            {
              

                HasProfileChanged = false;

                LoyaltyMemberService = loyaltyMemberService;

                GetProfile();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public override void OnViewAppearing()
        {
            try
            {
                base.OnViewAppearing();
                // Re-read from settings on each appearance rather than once in the constructor.
                IsGuestUser = App.SettingsService.IsGuestUser;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public override async Task GoBackAsync(object parameter = null, bool isAnimated = true)
        {
            try
            {
                // Leaving is refused while edits are pending: no navigation happens and no message
                // is shown.
                if (HasProfileChanged)
                    return;

                await base.GoBackAsync(parameter);
            }
            catch (Exception ex)
            {
                // Unlike the command handlers, navigation errors here are logged and rethrown to
                // the caller.
                ExceptionHandler.LogException(ex);
                throw;
            }
        }

        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // A picture result only marks the profile as changed; nothing is saved here.
                if (navigationData is CameraPicture) // refresh profile picture
                {
                    HasProfileChanged = true;
                }

                if (navigationData is OTPResult otpResult)
                {
                    this.OTPResult = otpResult;

                    // A successful result stays in OTPResult, so the second Save sees it and does
                    // not send the user to verification again for the same email.
                    if (otpResult.IsSuccessful)
                    {
                    
                        // email is changed and was successfuly verified by user

                        Save();

                    }
                    else
                    {
                        //reset the email
                        LoyaltyMember = OriginalLoyaltyMember.Clone();
                    }


                    // Returns early so an OTPResult is never also checked against the types below.
                    return base.InitializeAsync(navigationData);
                }
                else
                {
                    // Any other navigation value discards a stale verification result, so a later
                    // email change has to be verified again.
                    OTPResult = null;
                }

                if (navigationData is DatePickerResult)
                {
                    DatePickerResult datePickerResult = navigationData as DatePickerResult;
                    // Only a different date triggers a save; picking the same date leaves the
                    // flags untouched.
                    if (datePickerResult.Date != LoyaltyMember.DateOfBirth)
                    {
                        LoyaltyMember.DateOfBirth = datePickerResult.Date;
                        HasProfileChanged = true;
                        Save();
                    }
                }

                if (navigationData is Models.Country)
                {
                    Models.Country result = navigationData as Models.Country;
                    // A new country clears both city name and city ID; OnChangeCityLocationTapped
                    // loads cities by the member's country, so the old city would no longer match
                    // the list.
                    if (result.CountryID != LoyaltyMember.CountryID)
                    {
                        LoyaltyMember.CountryID = result.CountryID;
                        LoyaltyMember.CountryDescription = result.Description;
                        HasProfileChanged = true;
                        LoyaltyMember.CityLocation = "";
                        LoyaltyMember.CityLocationID = null;
                        Save();
                    }
                }

                if (navigationData is Models.CityLocation)
                {
                    Models.CityLocation result = navigationData as Models.CityLocation;
                    // Compared by description, so choosing the same name again does nothing even
                    // if its ID differs.
                    if (result.Description != LoyaltyMember.CityLocation)
                    {
                        // A city generated by the autocomplete from typed text is stored by name
                        // only with a null ID; a listed city also stores its ID.
                        if (!result.IsAutoCompleteGeneratedItem)
                        {
                            LoyaltyMember.CityLocationID = result.CityLocationID;
                        }
                        else
                        {
                            LoyaltyMember.CityLocationID = null;
                        }
                        
                        LoyaltyMember.CityLocation = result.Description;
                        HasProfileChanged = true;
                        Save();
                    }
                }
                // A member passed back from another page replaces the current one, refreshing the
                // snapshot and clearing HasProfileChanged through SetLoyaltyMember.
                if (navigationData is LoyaltyMember) // refresh member
                {
                    LoyaltyMember result = navigationData as LoyaltyMember;
                    SetLoyaltyMember(result);
                }

                return base.InitializeAsync(navigationData);

            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the navigation caller decides how to react.
                ExceptionHandler.LogException(ex);
                throw;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Callers (the constructor and Cancel) cannot await this async void method, so all load
        /// errors are handled here and IsLoading is always cleared in finally.
        /// </summary>
        private async void GetProfile()
        {
            // If user is not a real user, no need to make api call.
            if (App.SettingsService.IsGuestUser) return;

            try
            {
                IsLoading = true;
                SetLoyaltyMember(await LoyaltyMemberService.GetProfileAsync());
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
        /// Accepts the member only if it is non-null with a positive LoyaltyMemberID: that instance
        /// becomes LoyaltyMember and its clone the snapshot. Otherwise an empty LoyaltyMember is
        /// shown and the previous snapshot is kept. Either way HasProfileChanged is cleared, which
        /// lets GoBackAsync navigate again.
        /// </summary>
        private void SetLoyaltyMember(LoyaltyMember loyaltyMember)
        {
            try
            {
                //check if member has a loyalty ID
                if (loyaltyMember != null && loyaltyMember.LoyaltyMemberID > 0)
                {
                    LoyaltyMember = loyaltyMember;
                    OriginalLoyaltyMember = LoyaltyMember.Clone();
                }
                else
                {
                    LoyaltyMember = new LoyaltyMember();
                }

                HasProfileChanged = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Every profile edit ends here. Being async void, it returns to its caller at the first
        /// await, so handlers such as OnAllowPushNotificationsTapped finish before the server
        /// answers.
        /// </summary>
        private async void Save()
        {
            bool isProfileUpdated = false;
            try
            {
                IsBusy = true;

                // ValidationRules shows its own messages; a false result falls through to the
                // snapshot restore below.
                if (ValidationRules())
                {
                    bool didUserOkOTPValidation = true;
                    // Example: the email goes from a to b. The first Save sees a differing email
                    // and no OTPResult, opens the OTP page and stops. A successful result comes
                    // back through InitializeAsync, which stores it and calls Save again; now the
                    // check passes and the update is sent. A failed result makes InitializeAsync
                    // restore the snapshot instead.
                    if (OriginalLoyaltyMember.Email != LoyaltyMember.Email)
                    {

                        try
                        {
                            if (OTPResult == null || !OTPResult.IsSuccessful)
                            {
                                //verify the email

                                await NavigateToModalAsync<OTPViewModel>(LoyaltyMember.Email);
                                // The return below skips both the update and the restore, so the
                                // edited email stays on screen while verification is pending.
                                didUserOkOTPValidation = false;
                            }
                            else
                            {
                                didUserOkOTPValidation = true;
                            }
                        }
                        catch
                        {
                            // Failing to open the verification page also stops the save, and
                            // because the restore is skipped the unverified email remains in
                            // LoyaltyMember.
                            didUserOkOTPValidation = false;
                        }

                    }

                    if (!didUserOkOTPValidation)
                        return;

                    IsLoading = true;
                    LoyaltyMemberUpdateProfileResult loyaltyMemberUpdateProfileResult = await LoyaltyMemberService.UpdateProfileAsync(LoyaltyMember);

                    if (loyaltyMemberUpdateProfileResult != null)
                    {
                        // Duplicates are checked before success: a result flagged as a duplicate
                        // shows its message and counts as not updated, even if IsSuccess is also
                        // set.
                        if (loyaltyMemberUpdateProfileResult.IsEmailDuplicate)
                        {
                            CoreMessageDialog.Show(string.Format(Translator.Translate("EmailAlreadyExists"), LoyaltyMember.Email), string.Empty, "OK");
                        }
                        else if (loyaltyMemberUpdateProfileResult.IsMobileDuplicate)
                        {
                            CoreMessageDialog.Show(string.Format(Translator.Translate("MobileAlreadyExists"), LoyaltyMember.Mobile), string.Empty, "OK");
                        }
                        else if (loyaltyMemberUpdateProfileResult.IsSuccess)
                        {
                            // Settings get the member returned by the server first, then the view
                            // model adopts it, which also refreshes the snapshot and clears
                            // HasProfileChanged.
                            App.SettingsService.SetLoyaltyMember(loyaltyMemberUpdateProfileResult.LoyaltyMember);
                            SetLoyaltyMember(loyaltyMemberUpdateProfileResult.LoyaltyMember);
                            isProfileUpdated = true;
                        }
                    }
                    else
                    {
                        // Loading is cleared before awaiting the error dialog so the indicator is
                        // not left over it.
                        IsLoading = false;
                        await CoreMessageDialog.ShowAsync(Translator.Translate("Error"), "", "OK");
                    }
                }

                // Reached after failed validation, a duplicate, a null result or an unsuccessful
                // update; the snapshot instance becomes LoyaltyMember again and HasProfileChanged
                // is cleared. An exception jumps past this and keeps the edits.
                if (!isProfileUpdated)
                {
                    SetLoyaltyMember(OriginalLoyaltyMember);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
                IsBusy = false;
                // Clearing here means a verification result serves exactly one Save call.
                OTPResult = null;
            }
        }

        /// <summary>
        /// Discards local edits by reloading from the server; for guests GetProfile returns at
        /// once, so nothing is reset.
        /// </summary>
        private void Cancel()
        {
            try
            {
                GetProfile();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void ChangePassword()
        {
            // Ignores taps while another operation holds IsBusy, so a second tap cannot open the
            // page twice; finally releases the flag.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                //show change password page
                bool parameter = false;
                // Passes false as navigation data; what it means is decided by
                // ChangePasswordViewModel.
                await NavigateToModalAsync<ChangePasswordViewModel>(parameter);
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

        private async void OnProfilePictureTapped()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                List<string> actions = new List<string>
                {
                    Translator.Translate("TakePicture"),
                    Translator.Translate("PictureGallery")
                };

                // Removing is offered only when the member already has an image URL.
                if (!string.IsNullOrEmpty(LoyaltyMember.ImageURL))
                    actions.Add(Translator.Translate("RemovePicture"));

                string action = await CoreMessageDialog.ActionSheetAsync(
                    Translator.Translate("UpdateProfilePicture"),
                    Translator.Translate("Cancel"),
                    "",
                    actions.ToArray());

                // Null means the sheet was dismissed. Otherwise the returned label is matched
                // against freshly translated strings, so each comparison depends on Translator
                // returning the same text as when the sheet was built.
                if (action != null)
                {
                    byte[] imageData = null;

                    if (action == Translator.Translate("TakePicture"))
                    {
                        Media media = await MediaFunctions.TakePhotoAsync_V2(App.SettingsService.LoyaltyMemberID);
                        // A cancelled capture yields null media, leaving imageData null and the
                        // flag unchanged.
                        imageData = media?.MediaBytes;
                    }
                    else if (action == Translator.Translate("PictureGallery"))
                    {
                        Media media = await MediaFunctions.PickPhotoAsync_V2(App.SettingsService.LoyaltyMemberID);
                        imageData = media?.MediaBytes;
                    }
                    else if (action == Translator.Translate("RemovePicture"))
                    {
                        // Removing only clears the URL locally and flags the change; no save is
                        // started here.
                        LoyaltyMember.ImageURL = null;
                        HasProfileChanged = true;
                    }

                    // A captured or picked image with at least one byte only raises
                    // HasProfileChanged.
                    if (imageData != null && imageData.Length > 0)
                        HasProfileChanged = true;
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

        private async void OnGenderTapped()
        {
        }

        /// <summary>
        /// Collects one message per required field that is empty or whitespace after trimming
        /// (first name, last name, email) and shows them in one dialog; a blank first and last name
        /// gives two messages. A null field throws from Trim, which is logged and rethrown to
        /// Save's handler.
        /// </summary>
        private bool ValidationRules()
        {
            try
            {
                List<string> validationMessages = new List<string>();

                if (string.IsNullOrEmpty(LoyaltyMember.FirstName.Trim()))
                    validationMessages.Add(Translator.Translate("Firstname") + " " + Translator.Translate("IsRequired"));

                if (string.IsNullOrEmpty(LoyaltyMember.LastName.Trim()))
                    validationMessages.Add(Translator.Translate("Lastname") + " " + Translator.Translate("IsRequired"));

                if (string.IsNullOrEmpty(LoyaltyMember.Email.Trim()))
                    validationMessages.Add(Translator.Translate("Email") + " " + Translator.Translate("IsRequired"));

                if (validationMessages.Count > 0)
                {
                    CoreMessageDialog.Show(validationMessages, "", "OK");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw;
            }
        }

        private void OnAllowPushNotificationsTapped()
        {
            try
            {
                // If Save does not succeed it restores the snapshot, which undoes the toggle and
                // clears this flag again.
                HasProfileChanged = true;
                LoyaltyMember.ReceivePushNotification = !LoyaltyMember.ReceivePushNotification;
                Save();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void OnDateOfBirthTapped()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                // The current date seeds the picker; InitializeAsync saves a returned
                // DatePickerResult only when it differs from this date.
                await NavigateToModalAsync<DatePickerViewModel>(LoyaltyMember.DateOfBirth);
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

        private async void OnSignOutTapped()
        {
            if (IsBusy) return;
            try
            {
                // Progress during the confirmation and logout is shown through IsLoading.
                IsLoading = true;

                bool confirm = await CoreMessageDialog.ConfirmAsync(AppResources.MSG_ConfirmSignOut, AppResources.SignOut);

                if (confirm)
                {
                    // Guests are logged out locally; members go through the session service, and
                    // its errors are handled without stopping the flow.
                    if (App.SettingsService.IsGuestUser)
                    {
                        App.SettingsService.Logout();
                    }
                    else
                    {
                        try
                        {
                            await ViewModelLocator.Resolve<ILoyaltyMemberSessionService>().LogoutAsync();
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.HandleException(ex);
                        }
                    }

                    // Check if Logout succeed
                    if (!App.SettingsService.IsLoggedIn)
                    {
                        // Runs only when settings report the user as logged out; otherwise the
                        // user stays on the profile. The locator is cleaned for LoginViewModel
                        // before a new login page becomes the root.
                        ViewModelLocator.Cleanup(typeof(LoginViewModel), true);
                        Application.Current.MainPage = new NavigationPage(new LoginView());
                    }
                }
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

        private async void OnChangePinTapped()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // The whole member object is passed to the PIN page as navigation data.
                await NavigateToModalAsync<ChangePinViewModel>(LoyaltyMember);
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

        private async void OnChangeCountryTapped()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // The country list is fetched live on each tap and shown in a popup matched by
                // Description; InitializeAsync applies a returned Country only when its ID
                // differs.
                List<Models.Country> result = await ViewModelLocator.Resolve<ICountryService>().GetItemsLiveAsync();

                var customAutoCompleteEntry = new CustomAutoCompleteEntry(this, result, nameof(Models.Country.Description), null, false, null);

                await NavigationService.ShowPopupAsync(customAutoCompleteEntry);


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

        private async void OnChangeCityLocationTapped()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // Cities are fetched for the member's current country, so this list follows the
                // last country change.
                List<Models.CityLocation> result = await  ViewModelLocator.Resolve<ICityLocationService>().Get_ByCountry(LoyaltyMember.CountryID);

                // Unlike the country popup, this one is built with true and the CityLocation type;
                // InitializeAsync handles both listed and autocomplete-generated cities.
                var customAutoCompleteEntry = new CustomAutoCompleteEntry(this, result, nameof(Models.CityLocation.Description), null, true, typeof(Models.CityLocation));

                await NavigationService.ShowPopupAsync(customAutoCompleteEntry);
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

        /// <summary>
        /// Turns the current session into a sign-up: it logs out, cleans the locator's
        /// LoginViewModel, installs a new login page as the root, then calls SignUp on the resolved
        /// LoginViewModel. IsBusy is checked but not set here.
        /// </summary>
        private void OnCreateMyAccountTapped()
        {
            if (IsBusy) return;
            try
            {
                App.SettingsService.Logout();

                ViewModelLocator.Cleanup(typeof(LoginViewModel), true);

                Application.Current.MainPage = new NavigationPage(new LoginView());

                ViewModelLocator.Resolve<LoginViewModel>().SignUp();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void OnDeleteMyAccountTapped()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // Opens the account removal request page modally with no navigation data.
                await NavigateToModalAsync<AccountRemovalRequestViewModel>();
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
