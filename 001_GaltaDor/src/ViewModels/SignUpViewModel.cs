/*
 * Runs a multi-step loyalty-member sign-up form, keeping the entered data in one
 * LoyaltyMemberSignup object that every command and validation reads and changes.
 * CurrentSignUpStep moves through Identification, Profile and Kyc, and each step must pass
 * ValidateStep before the user can move forward. The country list loads in the background from the
 * constructor, and the city list reloads from the chosen country. Date and city choices come back
 * through InitializeAsync after modal navigation. Submission validates the current step, calls the
 * session service, then shows success, a duplicate-account popup or a generic error.
 */
using JalteTo.Mobile.Controls;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Models.Base;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class SignUpViewModel : JalteTo.Mobile.Core.Base.ViewModelBase
    {
        #region Properties
        /// <summary>
        /// Holds every form field; commands and validation change it in place, and the property
        /// setter raises a change notification only when the whole object is replaced.
        /// </summary>
        private LoyaltyMemberSignup _loyaltyMemberSignUp;
        public LoyaltyMemberSignup LoyaltyMemberSignup { get { return _loyaltyMemberSignUp; } set { _loyaltyMemberSignUp = value; OnPropertyChanged(); } }

        private string _password;
        public string Password { get { return _password; } set { _password = value; OnPropertyChanged(); } }

        private string _confirmPassword;
        public string ConfirmPassword { get { return _confirmPassword; } set { _confirmPassword = value; OnPropertyChanged(); } }

        /// <summary>
        /// Zero-based index cast to SignUpStep in ValidateStep, so 0 is Identification, 1 is
        /// Profile and 2 is Kyc.
        /// </summary>
        private int _currentSignUpStep;
        public int CurrentSignUpStep { get { return _currentSignUpStep; } set { _currentSignUpStep = value; OnPropertyChanged(); } }

        private ObservableCollection<Country> _countries;
        public ObservableCollection<Country> Countries { get { return _countries; } set { _countries = value; OnPropertyChanged(); } }

        private ObservableCollection<CityLocation> _cityLocations;
        public ObservableCollection<CityLocation> CityLocations { get { return _cityLocations; } set { _cityLocations = value; OnPropertyChanged(); } }

        #endregion Properties

        #region CommandProperties
        /// <summary>
        /// These are expression-bodied properties, so each read builds a new Command instance.
        /// </summary>
        public ICommand CommandSignUp => new Command(() => SignUpTapped());
        public ICommand CommandTakeNicPicture => new Command(() => TakeNicPicture());
        public ICommand CommandRemoveNicPicture => new Command(() => RemoveNicPicture());
        public ICommand CommandNextStep => new Command(() => ChangeStep(1));
        public ICommand CommandPreviousStep => new Command(() => ChangeStep(-1));
        public ICommand CommandDateOfBirthTapped => new Command(() => OnDateOfBirthTapped());
        public ICommand CommandSelectedCountryChanged => new Command(() => OnCountrySelected());
        public ICommand CommandSearchCityLocation => new Command(() => OnSearchCityLocation());
        /// <summary>
        /// Flips the agreement flag each time it runs; DisplayPrivacyPolicyTermsAndConditionsMode
        /// may also set it to true.
        /// </summary>
        public ICommand CommandIsAgreePrivacyPolicyTermsAndConditions => new Command(() => LoyaltyMemberSignup.IsAgree_PrivacyPolicyTermsAndConditions = !LoyaltyMemberSignup.IsAgree_PrivacyPolicyTermsAndConditions);
        public ICommand CommandIsAgreeNotificationsTapped => new Command(() => LoyaltyMemberSignup.IsAgree_Notifications = !LoyaltyMemberSignup.IsAgree_Notifications);
        public ICommand CommandTermsAndConditionsTapped => new Command(() => OnTermsAndConditionsTapped());
        public ICommand CommandPrivacyPolicyTapped => new Command(() => OnPrivacyPolicyTapped());

        /// <summary>
        /// Joins the portal base address and the relative path from settings with
        /// UriHelper.CombineUri; returns an empty string when the setting is null or empty, because
        /// EmptyIfNull makes its length 0.
        /// </summary>
        public string TermsAndConditionsUrl
        {
            get
            {
                if ("https://loyalty-portal.example/".Length > 0 && App.SettingsService.UrlTermsAndConditions.EmptyIfNull().Length > 0)
                {
                    return UriHelper.CombineUri("https://loyalty-portal.example/", App.SettingsService.UrlTermsAndConditions);
                }
                else return "";
            }
        }
        public string PrivacyPolicyUrl
        {
            get
            {
                if ("https://loyalty-portal.example/".Length > 0 && App.SettingsService.UrlPrivacyPolicy.EmptyIfNull().Length > 0)
                {
                    return UriHelper.CombineUri("https://loyalty-portal.example/", App.SettingsService.UrlPrivacyPolicy);
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from the built URL, so changes to settings show up without any
        /// cached state.
        /// </summary>
        public bool HasPrivacyPolicy { get { return PrivacyPolicyUrl.EmptyIfNull().Length > 0; } }
        public bool HasTermsAndConditions { get { return TermsAndConditionsUrl.EmptyIfNull().Length > 0; } }

        /// <summary>
        /// Picks how the agreement section is shown: 1 when both documents exist, 2 for terms only,
        /// 3 for privacy policy only, and 0 for neither. In the 0 case it also sets the agreement
        /// flag to true as a side effect, so reading this property changes the form data.
        /// </summary>
        public int DisplayPrivacyPolicyTermsAndConditionsMode
        {
            get
            {
                if (HasPrivacyPolicy && HasTermsAndConditions) return 1;
                if (HasTermsAndConditions) return 2;
                if (HasPrivacyPolicy) return 3;
                LoyaltyMemberSignup.IsAgree_PrivacyPolicyTermsAndConditions = true;
                return 0;
            }
        }
        #endregion CommandProperties

        #region Constructor
        /// <summary>
        /// Services are stored before RefreshCountries runs because that method reads
        /// _countryService; any failure during setup is handled here instead of thrown to the
        /// caller.
        /// </summary>
        public SignUpViewModel(JalteTo.Mobile.Core.Services.INavigationService navigationService, GaltaDor.Services.LoyaltyMemberSessionService loyaltyMemberSessionService, GaltaDor.Services.ICountryService countryService, GaltaDor.Services.ICityLocationService cityLocationService) : base(navigationService)
        {
            try
            {
                _loyaltyMemberSessionService = loyaltyMemberSessionService;

                LoyaltyMemberSignup = new LoyaltyMemberSignup();
                Password = string.Empty;
                ConfirmPassword = string.Empty;

                _countryService = countryService;
                _cityLocationService = cityLocationService;
                Countries = new ObservableCollection<Country>();
                CityLocations = new ObservableCollection<CityLocation>();

                // RefreshCountries is async void, so the constructor returns before countries
                // arrive and its errors are handled inside that method.
                RefreshCountries();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }
        #endregion Constructor

        #region Initialization

        /// <summary>
        /// Receives results from modal pages opened by this view model: a DatePickerResult fills
        /// the date of birth, and a CityLocation becomes the selected city. Other data types are
        /// only passed on to the base implementation.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                if (navigationData is DatePickerResult)
                {
                    LoyaltyMemberSignup.DateOfBirth = ((DatePickerResult)navigationData).Date;
                }
                if (navigationData is CityLocation)
                {
                    LoyaltyMemberSignup.SelectedCityLocation = (CityLocation)navigationData;
                }
                return base.InitializeAsync(navigationData);
            }
            catch (Exception e)
            {
                // On failure it still returns a completed task, so callers that await
                // initialization do not see the exception.
                ExceptionHandler.HandleException(e);
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Hardware or navigation back moves to the previous step while the form is past step 0,
        /// and leaves the page only from the first step.
        /// </summary>
        public override async Task GoBackAsync(object parameter = null, bool isAnimated = true)
        {
            try
            {
                if (CurrentSignUpStep > 0)
                {
                    ChangeStep(-1);
                }
                else
                {
                    await base.GoBackAsync(parameter, isAnimated);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        #endregion Initialization



        #region Methods
        /// <summary>
        /// The IsBusy check drops repeated taps while a submission is running, and finally clears
        /// both flags on every path, including validation failure.
        /// </summary>
        private async void SignUpTapped()
        {
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    IsLoading = true;

                    // Only the step currently on screen is validated here, not the earlier steps.
                    if (ValidateStep())
                    {
                        // A null result and an invalid result that is not a duplicate both end
                        // with the same generic error dialog.
                        var result = await _loyaltyMemberSessionService.SignUpAsync(LoyaltyMemberSignup);
                        if (result != null)
                        {
                            if (result.IsValid)
                            {
                                CoreMessageDialog.Show(Translator.Translate("MSG_SignUpSuccess"), Translator.Translate("Congratulations_"), "OK");
                                // Calls the base GoBackAsync directly, so after success the page
                                // closes even when CurrentSignUpStep is above 0, instead of
                                // stepping back through the form.
                                await base.GoBackAsync();
                            }
                            else
                            {
                                // When both duplicate flags are set, the email texts win because
                                // the email branch is checked first.
                                if (result.IsEmailDuplicate || result.IsMobileDuplicate)
                                {
                                    // Builds a two-column row of contact buttons, phone in column
                                    // 0 and email in column 1, that the result popup shows as its
                                    // custom actions.
                                    Grid customActions = new Grid();

                                    Button btn_PhoneCall = new Button() { Style = (Style)Application.Current.Resources["CircleButtonFont"], Text = "\uDB80\uDFF2", HorizontalOptions = LayoutOptions.Center };
                                    btn_PhoneCall.Clicked += (e, l) => { Functions.PlacePhoneCall("+15550100000"); };
                                    Button btn_Email = new Button() { Style = (Style)Application.Current.Resources["CircleButtonFont"], Text = "\uDB80\uDDEE", HorizontalOptions = LayoutOptions.Center };
                                    btn_Email.Clicked += (e, l) => { try { Email.ComposeAsync("", "", "support@loyalty-portal.example"); } catch (Exception exception) { ExceptionHandler.HandleException(exception); } };

                                    customActions.Children.Add(btn_PhoneCall, 0, 0);
                                    customActions.Children.Add(btn_Email, 1, 0);

                                    string headerTitle = "";
                                    string headerMessage = "";
                                    if (result.IsEmailDuplicate)
                                    {
                                        headerTitle = Translator.Translate("RESULT_SignUpDuplicateEmail_Title");
                                        headerMessage = Translator.Translate("RESULT_SignUpDuplicateEmail");
                                    }
                                    else if (result.IsMobileDuplicate)
                                    {
                                        headerTitle = Translator.Translate("RESULT_SignUpDuplicateMobile_Title");
                                        headerMessage = Translator.Translate("RESULT_SignUpDuplicateMobile");
                                    }

                                    // isValid false shows the popup as a failed result; no
                                    // transaction number applies to a sign-up.
                                    var resultPopup = new TransactionResultPopup(this, headerTitle, headerMessage, transactionNo: null, isValid: false, customActions);

                                    await NavigationService.ShowPopupAsync(resultPopup, false, true, Color.White);
                                }
                                else
                                {
                                    CoreMessageDialog.Show(Translator.Translate("MSG_ErrorOccured"), Translator.Translate("Error"), "OK");
                                }
                            }
                        }
                        else
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_ErrorOccured"), Translator.Translate("Error"), "OK");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsLoading = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Takes a photo with the member ID from settings and stores it on the form; a null result
        /// leaves any existing picture unchanged.
        /// </summary>
        private async void TakeNicPicture()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                var media = await MediaFunctions.TakePhotoAsync_V2(App.SettingsService.LoyaltyMemberID);

                if (media != null)
                {
                    LoyaltyMemberSignup.SetNicPicture(media);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the date picker modally with the current date of birth; the chosen date comes back
        /// through InitializeAsync as a DatePickerResult.
        /// </summary>
        private async void OnDateOfBirthTapped()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                await NavigateToModalAsync<DatePickerViewModel>(LoyaltyMemberSignup.DateOfBirth);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears the stored picture by passing null; failures are logged and rethrown instead of
        /// shown.
        /// </summary>
        private void RemoveNicPicture()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                LoyaltyMemberSignup.SetNicPicture(null);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns false after showing a dialog for the first failing field of the current step,
        /// checked in the order shown. Kyc has no checks, and a step value outside the enum matches
        /// no case, so both return true. Exceptions are logged and rethrown for ChangeStep or
        /// SignUpTapped to handle.
        /// </summary>
        private bool ValidateStep()
        {
            try
            {
                switch ((SignUpStep)CurrentSignUpStep)
                {
                    case SignUpStep.Identification:
                        LoyaltyMemberSignup.Email = LoyaltyMemberSignup.Email.EmptyIfNull().Trim().Replace(" ", "");
                        if (LoyaltyMemberSignup.Email.Length <= 0)
                        {
                            CoreMessageDialog.Show(Translator.Translate("Email") + " " + Translator.Translate("IsRequired"), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        if (LoyaltyMemberSignup.Email.IsValidEmail() == false)
                        {
                            CoreMessageDialog.Show(string.Format(Translator.Translate("IsInvalidEmail"), LoyaltyMemberSignup.Email), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        if (LoyaltyMemberSignup.FirstName.EmptyIfNull().Length <= 0)
                        {
                            CoreMessageDialog.Show(Translator.Translate("Firstname") + " " + Translator.Translate("IsRequired"), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        if (LoyaltyMemberSignup.LastName.EmptyIfNull().Length <= 0)
                        {
                            CoreMessageDialog.Show(Translator.Translate("Lastname") + " " + Translator.Translate("IsRequired"), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        // Spaces are removed only for this check, so a mobile number of "  "
                        // counts as missing, but the stored value is not changed.
                        if (LoyaltyMemberSignup.Mobile.EmptyIfNull().Trim().Replace(" ", "").Length <= 0)
                        {
                            CoreMessageDialog.Show(Translator.Translate("Mobile") + " " + Translator.Translate("IsRequired"), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        break;
                    case SignUpStep.Profile:
                        if (LoyaltyMemberSignup.DateOfBirth.HasValue == false)
                        {
                            CoreMessageDialog.Show(Translator.Translate("DateOfBirth") + " " + Translator.Translate("IsRequired"), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        // Checks the CityLocation string on the form, which may be set by choosing
                        // SelectedCityLocation either through InitializeAsync or by
                        // auto-selection.
                        if (string.IsNullOrEmpty(LoyaltyMemberSignup.CityLocation))
                        {
                            CoreMessageDialog.Show(Translator.Translate("City") + " " + Translator.Translate("IsRequired"), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        if (LoyaltyMemberSignup.CountryID.HasValue == false)
                        {
                            CoreMessageDialog.Show(Translator.Translate("Country") + " " + Translator.Translate("IsRequired"), Translator.Translate("Invalid"), "OK");
                            return false;
                        }
                        break;
                    case SignUpStep.Kyc:
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Moving back (negative increment) skips validation; moving forward runs it and stays on
        /// the current step if it fails. For example, from step 1 with no date of birth, +1 leaves
        /// CurrentSignUpStep at 1.
        /// </summary>
        private void ChangeStep(int increment)
        {
            try
            {
                if (increment < 0 || ValidateStep())
                {
                    CurrentSignUpStep += increment;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// If loading cities fails, the selected country is cleared, so the form does not keep a
        /// country with no matching city list.
        /// </summary>
        private async void OnCountrySelected()
        {
            try
            {
                await RefreshCityLocations();
            }
            catch (Exception e)
            {
                LoyaltyMemberSignup.SelectedCountry = null;
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Requires a country first and shows a toast otherwise; the return inside try still runs
        /// finally, so IsBusy is reset.
        /// </summary>
        private async void OnSearchCityLocation()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                if (LoyaltyMemberSignup.CountryID.HasValue == false)
                {
                    MessageDialog.Toast(string.Concat(Translator.Translate("Country"), " ", Translator.Translate("IsRequired")));
                    return;
                }
                // Loads cities only when the list is empty, which covers the case where no
                // country-change command has run yet.
                if (CityLocations is null || CityLocations.Count == 0)
                {
                    await RefreshCityLocations();
                }
                AutoCompletePickerPage selectionPage = new AutoCompletePickerPage(this, CityLocations, "Description");

                // The popup gets the shared CityLocations collection and the property name
                // "Description", which is also the sort key of that list.
                CustomAutoCompleteEntry selectionPopup = new CustomAutoCompleteEntry(this, CityLocations, "Description");
                await NavigationService.ShowPopupAsync(selectionPopup);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// With no country the list is replaced by an empty one; otherwise cities are fetched for
        /// the country and sorted by Description. Errors are logged and rethrown to the caller.
        /// </summary>
        private async Task RefreshCityLocations()
        {
            try
            {
                if (LoyaltyMemberSignup.CountryID.HasValue == false)
                {
                    CityLocations = new ObservableCollection<CityLocation>();
                }
                else
                {
                    var refreshedItems = await _cityLocationService.Get_ByCountry(LoyaltyMemberSignup.CountryID.Value);
                    CityLocations = new ObservableCollection<CityLocation>(refreshedItems.OrderBy(x => x.Description));

                    // A country with exactly one city gets it chosen automatically, so the user
                    // does not have to open the picker.
                    if (CityLocations.Count == 1)
                    {
                        LoyaltyMemberSignup.SelectedCityLocation = CityLocations[0];
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Replaces the whole collection so bindings get one change notification; when only one
        /// country comes back it is selected automatically.
        /// </summary>
        private async void RefreshCountries()
        {
            try
            {
                var refreshedItems = await _countryService.GetItemsLiveAsync();

                Countries = new ObservableCollection<Country>(refreshedItems);
                if (Countries.Count == 1)
                {
                    LoyaltyMemberSignup.SelectedCountry = Countries[0];
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Does nothing while busy or when no terms URL is configured; otherwise it opens the page
        /// in the system browser.
        /// </summary>
        private async void OnTermsAndConditionsTapped()
        {
            if (IsBusy || HasTermsAndConditions == false) return;
            try
            {
                IsBusy = true;
                await Browser.OpenAsync(TermsAndConditionsUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same guard and browser behaviour as the terms handler, using the privacy policy URL.
        /// </summary>
        private async void OnPrivacyPolicyTapped()
        {
            if (IsBusy || HasPrivacyPolicy == false) return;
            try
            {
                IsBusy = true;
                await Browser.OpenAsync(PrivacyPolicyUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region Services
        /// <summary>
        /// Set once in the constructor and used by the submit, country and city methods.
        /// </summary>
        private readonly LoyaltyMemberSessionService _loyaltyMemberSessionService;
        private readonly GaltaDor.Services.ICountryService _countryService;
        private readonly GaltaDor.Services.ICityLocationService _cityLocationService;
        #endregion Services

        #endregion Methods

        /// <summary>
        /// Member order sets the numeric values that CurrentSignUpStep is compared against, so
        /// reordering changes which checks run at each step.
        /// </summary>
        private enum SignUpStep { Identification, Profile, Kyc };
    }
}
