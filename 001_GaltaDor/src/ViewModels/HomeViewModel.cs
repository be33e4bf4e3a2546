/*
 * Drives the home screen. Each time the view appears it copies the signed-in member's name,
 * initials, picture URL and guest flag from App.SettingsService. When the device is online it then
 * loads the wallet balance and the latest transactions through ILoyaltyMemberService. LoadData is
 * the shared entry point for appearing, pull-to-refresh and connectivity changes, and it starts
 * two fire-and-forget loads that each have their own loading flag. The tap handlers return early
 * while IsBusy is set, and most of them hold it for their own duration. Guests skip both loads,
 * and the transaction and QR code actions offer to switch them to account creation instead.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaltaDor.Models;
using System.Windows.Input;
using GaltaDor.Services;
using GaltaDor.Views;
using Xamarin.CommunityToolkit.Extensions;
namespace GaltaDor.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        #region Private Variables

        private string _fullName;
        private string _initials;
        private string _profilePictureURL;
        /// <summary>
        /// Backing field for the pull-to-refresh indicator; LoadData clears it on every call.
        /// </summary>
        private bool _isRefreshingData;
        private List<LoyaltyTransactionHistory> _recentTransactions;
        /// <summary>
        /// Per-request flags that stop a second balance or history request from starting while one
        /// is still awaiting the service.
        /// </summary>
        private bool _isLoadingRecentTransactions;
        private bool _isLoadingWalletBalance;
        private WalletBalance _walletBalance;
        private bool _isGuestUser;
        private bool _isOnline;
        #endregion

        #region Dependency Injection

        //dependency injections go here
        public ILoyaltyMemberService LoyaltyMemberService { get; }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the FullName.
        /// </summary> 
        public string FullName
        {
            get { return _fullName; }
            set
            {
                _fullName = value;
                OnPropertyChanged(nameof(FullName));
            }
        }

        /// <summary>
        /// Gets or sets the Initials.
        /// </summary> 
        public string Initials
        {
            get { return _initials; }
            set
            {
                _initials = value;
                OnPropertyChanged(nameof(Initials));
            }
        }

        /// <summary>
        /// Gets or sets the profile picture URL.
        /// </summary> 
        public string ProfilePictureURL
        {
            get { return _profilePictureURL; }
            set
            {
                _profilePictureURL = value;
                OnPropertyChanged(nameof(ProfilePictureURL));
            }
        }

        /// <summary>
        /// Replaced as a whole list after each history request, so the view rebinds through one
        /// change notification. It stays null until the first successful load, and therefore always
        /// for guests.
        /// </summary>
        public List<LoyaltyTransactionHistory> RecentTransactions
        {
            get { return _recentTransactions; }
            set
            {
                _recentTransactions = value;
                OnPropertyChanged(nameof(RecentTransactions));
            }
        }

        /// <summary>
        /// LoadWalletBalance never assigns null here, because it substitutes an empty WalletBalance
        /// when the service returns none. It is null only before the first load or for guests.
        /// </summary>
        public WalletBalance WalletBalance
        {
            get { return _walletBalance; }
            set
            {
                _walletBalance = value;
                OnPropertyChanged(nameof(WalletBalance));
            }
        }
        #endregion

        #region Commands  

        /// <summary>
        /// ProfilePictureTapped Command
        /// Allows user to navigate to my profile page
        /// </summary>
        public ICommand CommandProfilePictureTapped => new Xamarin.Forms.Command(OnProfilePictureTapped);

        /// <summary>
        /// PullToRefreshDataCommand
        /// </summary>
        public ICommand CommandPullToRefresh => new Xamarin.Forms.Command(LoadData);

        /// <summary>
        /// Logout Command
        /// Allows user to logout and navigate to login page
        /// </summary>
        public ICommand CommandLogout => new Xamarin.Forms.Command(Logout);

        /// <summary>
        /// View All Transaction Command
        /// Allows user to navigate to the view all transactions history list page
        /// </summary>
        public ICommand CommandViewAllTransactions => new Xamarin.Forms.Command(ViewAllTransactions);

        /// <summary>
        /// Command for clicking on the Qr code button
        /// </summary>
        public ICommand CommandQrCodeTapped => new Xamarin.Forms.Command(QrCodeTapped);

        /// <summary>
        /// Create ZentaDor Account
        /// Allows the user to create a tribe account with the logout scenario
        /// </summary>
        public ICommand CommandCreateMyAccount => new Xamarin.Forms.Command(OnCreateMyAccountTapped);

        /// <summary>
        /// Cleared at the start of every LoadData call, including calls that return early, so the
        /// refresh spinner stops even when offline or busy. It is cleared before the loads finish,
        /// since LoadData does not await them.
        /// </summary>
        public bool IsRefreshingData
        {
            get { return _isRefreshingData; }
            set
            {
                _isRefreshingData = value;
                OnPropertyChanged(nameof(IsRefreshingData));
            }
        }
        /// <summary>
        /// Cached copy of the settings flag for binding. The load and tap methods read
        /// App.SettingsService.IsGuestUser directly instead.
        /// </summary>
        public bool IsGuestUser
        {
            get { return _isGuestUser; }
            set
            {
                _isGuestUser = value;
                OnPropertyChanged(nameof(IsGuestUser));
            }
        }

        public bool IsLoadingRecentTransactions
        {
            get { return _isLoadingRecentTransactions; }
            set
            {
                _isLoadingRecentTransactions = value;
                OnPropertyChanged(nameof(IsLoadingRecentTransactions));
            }
        }

        public bool IsLoadingWalletBalance
        {
            get { return _isLoadingWalletBalance; }
            set
            {
                _isLoadingWalletBalance = value;
                OnPropertyChanged(nameof(IsLoadingWalletBalance));
            }
        }

        /// <summary>
        /// Computed on every read and never announced by a change notification of its own. An empty
        /// member GUID yields null, so the view has no value to render.
        /// </summary>
        public string QrCodeValue
        {
            get
            {
                // encrypt our guid to make it less visible
                if (App.SettingsService.LoyaltyMemberGUID.Length > 0)
                {
                    return Encryption_V2.Encrypt(App.SettingsService.LoyaltyMemberGUID, Definitions.LoyaltyMemberQrCodeEncryptionKey);
                }

                return null;
            }
        }

        /// <summary>
        /// Refreshed on each appearance and each connectivity change; LoadData returns without
        /// loading while it is false.
        /// </summary>
        public bool IsOnline
        {
            get { return _isOnline; }
            set
            {
                _isOnline = value;
                OnPropertyChanged(nameof(IsOnline));
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Only stores the injected service. Any failure is handed to ExceptionHandler rather than
        /// thrown out of construction.
        /// </summary>
        public HomeViewModel(INavigationService navigationService,
                             ILoyaltyMemberService loyaltyMemberService
                             ) :
                             base(navigationService)
        {
            try
            {
                LoyaltyMemberService = loyaltyMemberService;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region View Model

        /// <summary>
        /// Use this method to load the data model and bind the actual view on load.
        /// </summary>
        /// <param name="navigationData">
        /// An object used for passing data when navigating to this view, e.g. Newly selected PartnerMember.
        /// </param>
        /// <returns></returns>
        public override Task InitializeAsync(object navigationData)
        {
            // Adds no setup of its own. An exception thrown synchronously by the base call is
            // logged and rethrown, while a faulted returned task passes through untouched.
            try
            {
                return base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion

        #region Events    

        /// <summary>
        /// This method handles the event triggered when the Appearing event of the view is triggered.
        /// Perform any code required here.
        /// </summary>
        public override void OnViewAppearing()
        {
            try
            {
                base.OnViewAppearing();

                // Removing the handler before adding it keeps a single subscription however many
                // times the view appears, so one network change triggers one reload rather than
                // one per appearance.
                Connectivity.ConnectivityChanged -= OnConnectivityChanged;
                Connectivity.ConnectivityChanged += OnConnectivityChanged;

                IsGuestUser = App.SettingsService.IsGuestUser;
                FullName = App.SettingsService.FullName;
                // Initials come from the stored full name through the GetInitials extension, with
                // 2 as its argument.
                Initials = App.SettingsService.FullName.GetInitials(2);
                ProfilePictureURL = App.SettingsService.ImageURL;

                // IsOnline has to be set before LoadData, which reads it to decide whether to load
                // anything.
                IsOnline = Functions.IsInternetAvailable(false);

                LoadData();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs for every network change while subscribed. Regaining connectivity refreshes the
        /// data, while losing it only updates IsOnline because LoadData then returns early.
        /// Exceptions are logged and rethrown to the event raiser.
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                IsOnline = Functions.IsInternetAvailable(false);
                LoadData();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// This method handles the event triggered when the Disappeared event of the view is triggered.
        /// Perform any code required here.
        /// </summary>
        public override void OnViewDisappearing()
        {
            try
            {
                base.OnViewDisappearing();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The two loaders are async void, so each returns at its first await and the finally here
        /// clears IsBusy almost at once. IsBusy therefore covers only the synchronous start, and
        /// overlapping requests are prevented by the per-load flags instead.
        /// </summary>
        private void LoadData()
        {
            IsRefreshingData = false;

            // For example, a pull-to-refresh while offline reaches here with IsOnline false. No
            // request is made, but the spinner has already been stopped above.
            if (IsBusy || !IsOnline)
                return;

            try
            {
                IsBusy = true;
                LoadWalletBalance();
                LoadRecentTransactions();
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

        private async void LoadRecentTransactions()
        {
            // Guests never request history. A request that is already running makes a repeat call
            // a no-op rather than queueing it.
            if (IsLoadingRecentTransactions || App.SettingsService.IsGuestUser) { return; }

            try
            {
                IsLoadingRecentTransactions = true;

                // The service is called with 0 and 5, and its result replaces the whole list. If
                // the call fails, ExceptionHandler reports it and the previous list stays bound.
                RecentTransactions = await LoyaltyMemberService.GetTransactionHistoryAsync(0, 5);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoadingRecentTransactions = false;
            }
        }

        private async void LoadWalletBalance()
        {
            if (IsLoadingWalletBalance || App.SettingsService.IsGuestUser) { return; }

            try
            {
                IsLoadingWalletBalance = true;

                var result = await LoyaltyMemberService.GetWalletBalanceAsync();
                // A null reply is turned into an empty WalletBalance so the bindings always have
                // an object to read.
                if (result == null)
                {
                    result = new WalletBalance();
                }

                WalletBalance = result;

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoadingWalletBalance = false;
            }
        }

        /// <summary>
        /// Prefers switching the shell's profile tab over pushing a page. When the main page is the
        /// app shell, it takes the top-level item routed "Route_TabBar" and, within it, the first
        /// child whose route contains "Route_TabBar_Profile". Only if either is missing, or the
        /// main page is not the shell, does it navigate to ProfileViewModel.
        /// </summary>
        async void OnProfilePictureTapped()
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;
                if (Xamarin.Forms.Application.Current.MainPage is AppShellView shell)
                {
                    var item = shell.Items.Where(x => x.Route == "Route_TabBar")
                                          .FirstOrDefault();
                    if (item != null)
                    {
                        var subItem = item.Items.Where(x => x.Route.Contains("Route_TabBar_Profile"))
                                                .FirstOrDefault();
                        if (subItem != null)
                        {
                            shell.CurrentItem = subItem;
                            // Returning inside try still runs the finally, so IsBusy is cleared on
                            // the tab-switch path too.
                            return;
                        }
                    }
                }
                await NavigateToAsync<ProfileViewModel>();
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
        /// On Logout
        /// </summary>
        async void Logout()
        {
            if (IsBusy) { return; }

            try
            {
                // Logout shows progress with IsLoading rather than IsBusy; the guard above checks
                // only IsBusy.
                IsLoading = true;

                // if a guest 
                if (App.SettingsService.IsGuestUser)
                {
                    // simply logout
                    App.SettingsService.Logout();
                }
                else
                {
                    // Member sessions end through the session service resolved from
                    // ViewModelLocator at call time, not through an injected dependency.
                    await ViewModelLocator.Resolve<ILoyaltyMemberSessionService>().LogoutAsync();
                }

                // The page switch depends on the resulting settings state. If logout leaves
                // IsLoggedIn true, the user stays on the home screen.
                if (!App.SettingsService.IsLoggedIn)
                {
                    // Cleanup login viewmodel so it can be re-initialized
                    ViewModelLocator.Cleanup(typeof(LoginViewModel), true);

                    // Replacing MainPage with a new navigation stack discards the shell, so the
                    // home screen is not on the back stack of the login page.
                    Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new LoginView());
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

        async void ViewAllTransactions()
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;
                if (App.SettingsService.IsGuestUser)
                {
                    // Guests get a confirmation dialog instead of the history page; any answer
                    // other than Yes just returns.
                    if (await CoreMessageDialog.ConfirmAsync(Translator.Translate("GuestAccountFeatureNotAvailable"), "", Translator.Translate("Yes")))
                    {
                        // IsBusy must be cleared first because OnCreateMyAccountTapped returns at
                        // once while it is set. Without this, answering Yes would do nothing.
                        IsBusy = false;
                        OnCreateMyAccountTapped();
                    }
                    return;
                }
                await NavigateToAsync<TransactionHistoryViewModel>();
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

        ///<summary>
        ///Function that handles the logic for the Qr code button
        ///</summary>
        async void QrCodeTapped()
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;
                // Same guest gate as ViewAllTransactions; members get the QR code page pushed as a
                // modal.
                if (App.SettingsService.IsGuestUser)
                {
                    if (await CoreMessageDialog.ConfirmAsync(Translator.Translate("GuestAccountFeatureNotAvailable"), "", Translator.Translate("Yes")))
                    {
                        IsBusy = false;
                        OnCreateMyAccountTapped();
                    }
                    return;
                }
                await NavigateToModalAsync<ProfileQrCodeViewModel>();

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
        /// Function that logs out a guest user so that they can create an account and then navigates them to the login page with the create account tab open
        /// </summary>
        void OnCreateMyAccountTapped()
        {
            // Reached from its command and from the guest prompts above, which clear IsBusy before
            // calling. It never sets IsBusy itself and handles its own exceptions.
            if (IsBusy) { return; }

            try
            {
                // The guest session is ended before the login page is installed.
                App.SettingsService.Logout();
                // Cleanup login viewmodel so it can be re-initialized
                ViewModelLocator.Cleanup(typeof(LoginViewModel), true);
                Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new LoginView());
                // Resolved after the cleanup above and after MainPage is replaced; SignUp then
                // opens the sign-up page as a modal.
                ViewModelLocator.Resolve<LoginViewModel>().SignUp();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
    }
}
