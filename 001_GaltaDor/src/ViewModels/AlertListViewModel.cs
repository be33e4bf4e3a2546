/*
 * Pages a signed-in user's notification inbox into an ObservableCollection for an incrementally
 * loading list. RefreshData is the single loading path. A forced refresh starts at offset zero and
 * replaces the collection, while a normal call skips the items already held and merges the next
 * page in. RemainingItemsThreshold tells the list when to ask for more: it is set to -1 when a
 * reload starts or a short page comes back, and to DefaultRemainingItemsThreshold after a full
 * page. Guests get no inbox, since loading, selecting and mark-all-as-read all return early for
 * them.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class AlertListViewModel : ViewModelBase
    {
        #region PRIVATE PROPERTIES
        
        private ObservableCollection<MobileNotification> _notifications;
        /// <summary>
        /// Bound to the list's remaining-items trigger. -1 turns load-more off, and 5 asks for more
        /// once five unseen items remain.
        /// </summary>
        private int _remainingItemsThreshold;
        private bool _isRefreshingNotifications;

        #endregion

        #region SERVICES

        private readonly IMobileNotificationService? MobileNotificationService;
        
        #endregion
        
        
        public const int DefaultRemainingItemsThreshold = 5;
        /// <summary>
        /// Expected page size. It is not passed to the service, so it has to agree with how many
        /// items GetInboxLiveAsync returns per call; a smaller page is taken as the last one.
        /// </summary>
        public const int DefaultTake = 30;
        
        
        #region PUBLIC PROPERTIES

        public ObservableCollection<MobileNotification> Notifications
        {
            get => _notifications;
            set
            {
                _notifications = value;
                OnPropertyChanged(nameof(Notifications));
            }
        }

        #endregion

        #region COMMANDS

        public ICommand CommandNotificationSelected => 
            new Command<MobileNotification>((param) => OnNotificationSelected(param));
        
        public ICommand CommandRefresh =>
            new Command(() => RefreshData(true));
        
        public ICommand CommandLoadMore =>
            new Command(() =>
            {
                try
                {
                    // Loads more only when at least one full page is held. For example, 12 items
                    // means the first page was already short, so there is nothing further to
                    // fetch.
                    if (Notifications is not { Count: >= DefaultTake }) return;

                    // Called without forceRefresh, so the fetch starts after the items already in
                    // the collection.
                    RefreshData();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            });

        public ICommand CommandMarkAllAsRead =>
            new Command(() => OnMarkAllAsRead());

        #endregion
        
        #region INHERITED PROPERTIES

        public int RemainingItemsThreshold
        {
            get => _remainingItemsThreshold;
            set
            {
                _remainingItemsThreshold = value;
                OnPropertyChanged(nameof(RemainingItemsThreshold));
            }
        }
        
        public bool IsRefreshingNotifications
        {
            get { return _isRefreshingNotifications; }
            set
            {
                _isRefreshingNotifications = value;
                OnPropertyChanged(nameof(IsRefreshingNotifications));
            }
        }

        #endregion
        
        #region CONSTRUCTOR

        public AlertListViewModel(JalteTo.Mobile.Core.Services.INavigationService navigationService,
            IMobileNotificationService? mobileNotificationService) : base(navigationService)
        {
            try
            {
                MobileNotificationService = mobileNotificationService;
                Notifications = null;
                // Paging stays off until a full first page arrives.
                RemainingItemsThreshold = -1;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
        
        #region INHERITED METHODS

        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // Only a true bool triggers a reload here; any other navigation data is ignored.
                if (navigationData is bool refresh)
                {
                    if (refresh)
                    {
                        RefreshData(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return base.InitializeAsync(navigationData);
        }

        #endregion
        
        #region HELPER METHODS

        public async void RefreshData(bool forceRefresh = false)
        {
            // IsRefreshingNotifications is also cleared on this early exit, so the pull-to-refresh
            // indicator stops even when the load is skipped.
            if (IsBusy || App.SettingsService.IsGuestUser) { IsRefreshingNotifications = false; return; }
            
            try
            {
                IsBusy = true;

                var skip = 0;

                if (!forceRefresh)
                {
                    if (Notifications is {Count: > 0})
                    {
                        // Worked example: with 30 items held, skip is 30, and the service is asked
                        // for items after the first 30.
                        skip = Notifications.Count;
                    }
                }

                if (skip == 0)
                {
                    // Turns load-more off while a first page loads, so the list cannot trigger a
                    // follow-up fetch against the data being replaced.
                    RemainingItemsThreshold = -1;
                }

                var results = await MobileNotificationService.GetInboxLiveAsync(skip);

                if (results != null)
                {
                    if (skip == 0)
                    {
                        // A new collection replaces the old one, so a forced refresh drops items
                        // the service no longer returns.
                        Notifications = new ObservableCollection<MobileNotification>(results);
                    }
                    else
                    {
                        foreach (var result in results)
                        {
                            // Each result is merged through the AddOrReplace extension one at a
                            // time rather than by rebuilding the collection.
                            Notifications.AddOrReplace(result);
                        }
                    }

                    // Example: 30 results keep the threshold at 5 so another page can be
                    // requested, while 29 or fewer end paging at -1.
                    if (results.Count < DefaultTake)
                    {
                        RemainingItemsThreshold = -1;
                    }
                    else
                    {
                        RemainingItemsThreshold = DefaultRemainingItemsThreshold;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
                // Cleared on every exit, including failures, so the refresh indicator always
                // stops.
                IsRefreshingNotifications = false;
            }
        }

        private async void OnNotificationSelected(MobileNotification param)
        {
            if (IsBusy || App.SettingsService.IsGuestUser) return;
            try
            {
                IsBusy = true;

                await NavigateToAsync<AlertDetailViewModel>(param);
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
        
        private async void OnMarkAllAsRead()
        {
            if (IsBusy || App.SettingsService.IsGuestUser) return;

            try
            {
                IsLoading = true;
                
                await MobileNotificationService.MarkAllAsRead();

                IsLoading = false;
                
                // Reloads from offset zero afterwards, so every item shows the read state held by
                // the service.
                RefreshData(true);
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

        #endregion

        #region INHERITED METHODS

        public override void OnViewAppearing()
        {
            try
            {
                // Every appearance forces a reload from the first page, so returning from the
                // detail view shows read states updated there.
                RefreshData(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion
    }
}
