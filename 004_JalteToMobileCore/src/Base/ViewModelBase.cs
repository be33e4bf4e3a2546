/*
 * Base view model holding busy, loading, enabled and online flags for binding. It wraps the
 * injected INavigationService in overridable navigation methods that log and rethrow failures, and
 * it tracks network access. Connectivity comes from the static Connectivity.ConnectivityChanged
 * event: the constructor and OnViewAppearing subscribe, and OnViewDisappearing unsubscribes, with
 * the pages calling the latter two. Every change, from the event or a catch-up on appearing, goes
 * through the virtual OnConnectivityChanged(NetworkAccess), which subclasses override to react.
 * Back presses end in GoBackAsync unless IsHardwareBackButtonDisabled is set.
 */
#region using

using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Base
{
    public partial class ViewModelBase : ExtendedBindableObject
    {
        #region Fields

        /// <summary>
        /// Public so pages and subclasses can use it directly; if the constructor received null,
        /// each navigation wrapper below throws when called.
        /// </summary>
        public readonly INavigationService NavigationService;

        private bool _isLoading;


        private bool _isBusy;
        private bool _isEnabled;
        private bool _isHardwareBackButtonDisabled;

        private bool _isOnline;

        #endregion

        #region Properties
        
        public readonly Guid Id;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                // Loading implies busy: IsBusy takes the same value and raises its own change
                // before IsLoading does.
                IsBusy = value;

                if (value == true)
                {                    
                    // Each set shows or hides the loading dialog, even when the value has not
                    // changed.
                    CoreMessageDialog.ShowLoading(null);
                }
                else
                {
                    CoreMessageDialog.HideLoading();
                }

                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        public bool IsHardwareBackButtonDisabled
        {
            get
            {
                return _isHardwareBackButtonDisabled;
            }
            set
            {
                _isHardwareBackButtonDisabled = value;
                OnPropertyChanged(nameof(IsHardwareBackButtonDisabled));
            }
        }

        public bool IsDebug
        {
            get
            {
                // True only when running on an emulator or simulator, whatever the build
                // configuration.
                if (Xamarin.Essentials.DeviceInfo.DeviceType == DeviceType.Virtual)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The base OnConnectivityChanged records CurrentNetworkAccess only and does not set this
        /// flag.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                _isOnline = value;
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        /// <summary>
        /// Last network access passed to OnConnectivityChanged; OnViewAppearing compares it with
        /// the live value to catch up on missed changes.
        /// </summary>
        public NetworkAccess CurrentNetworkAccess { get; set; }

        #endregion

        #region Commands

        public ICommand CommandGoBack
        {
            get
            {
                // A new Command is built on each read, and the navigation task is discarded, so
                // the command does not wait for it.
                return new Command(() =>
                {
                    _ = GoBackAsync();
                });
            }
        }

        #endregion
    }

    // View Model life cycle
    public partial class ViewModelBase : ExtendedBindableObject
    {
        #region Constructors

        public ViewModelBase(INavigationService navigationService)
        {
            try
            {
                Id = Guid.NewGuid();

                IsEnabled = true;

                NavigationService = navigationService;
                IsHardwareBackButtonDisabled = false;

                // Seeds CurrentNetworkAccess before any event arrives; this virtual call reaches a
                // subclass override before that subclass's constructor body has run.
                OnConnectivityChanged(Connectivity.NetworkAccess);

                // ConnectivityChanged is a static event; removing first keeps this instance
                // subscribed at most once, and the subscription keeps it referenced until its view
                // disappears (OnViewDisappearing).
                Connectivity.ConnectivityChanged -= OnConnectivityChanged;
                Connectivity.ConnectivityChanged += OnConnectivityChanged;
            }
            catch (Exception ex)
            {
                // Failures are passed to ExceptionHandler rather than rethrown here, so
                // construction carries on.
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion
    }

    // Life cycle / Navigation overridable methods
    public partial class ViewModelBase : ExtendedBindableObject
    {
        #region Methods

        public virtual void InitializeServices()
        {
            // The base version throws, so any caller of this method needs a subclass override.
            throw new NotImplementedException("InitializeServices method not implemented");
        }

        public virtual Task InitializeAsync(object navigationData)
        {
            // The default does nothing and completes at once; its false result is not visible
            // through the Task return type.
            return Task.FromResult(false);
        }

        public virtual Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            try
            {
                // The wrappers return the service's task without awaiting it, so the catch only
                // sees exceptions thrown before a task exists; faults inside the task reach the
                // awaiting caller unlogged.
                return NavigationService.NavigateToAsync<TViewModel>();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        public virtual Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            try
            {
                return NavigationService.NavigateToAsync<TViewModel>(parameter);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        public virtual Task NavigateToModalAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            try
            {
                return NavigationService.NavigateToModalAsync<TViewModel>();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        public virtual Task NavigateToModalAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            try
            {
                return NavigationService.NavigateToModalAsync<TViewModel>(parameter);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        public virtual Task GoBackAsync(object parameter = null, bool isAnimated = true)
        {
            try
            {
                return NavigationService.GoBackAsync(parameter, isAnimated);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        public virtual async Task<bool> HardwareBackButtonPressedAsync()
        {
            try
            {
                // When disabled, the press is still reported as handled, so the page stays where
                // it is.
                if (!IsHardwareBackButtonDisabled)
                {
                    await GoBackAsync();
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        public virtual Task RemoveBackStackAsync()
        {
            try
            {
                return NavigationService.RemoveBackStackAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Called by ContentPageBase and PopupPageBase before their base appearing logic. Listens to
        /// connectivity again, first catching up with a change made while the view was away.
        /// </summary>
        public virtual void OnViewAppearing()
        {
            if (CurrentNetworkAccess != Connectivity.NetworkAccess)
            {
                OnConnectivityChanged(Connectivity.NetworkAccess);
            }

            // Removing before adding keeps a single subscription even if appearing fires twice
            // without a disappearing in between.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        /// <summary>
        /// Stops listening to connectivity, so that the static event does not keep this instance alive.
        /// </summary>
        public virtual void OnViewDisappearing()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        #endregion
    }

    // Connectivity
    public partial class ViewModelBase : ExtendedBindableObject
    {
        #region Methods

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                // Adapts the static event to the overridable method; errors go to ExceptionHandler
                // instead of propagating into the event's raiser.
                OnConnectivityChanged(e.NetworkAccess);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public virtual void OnConnectivityChanged(NetworkAccess networkAccess)
        {
            try
            {
                // Overrides should call base or set CurrentNetworkAccess themselves, since
                // OnViewAppearing compares against it to detect missed changes.
                CurrentNetworkAccess = networkAccess;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion
    }
}
