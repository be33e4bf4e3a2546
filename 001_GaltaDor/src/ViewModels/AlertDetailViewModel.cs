/*
 * Shows one mobile notification and marks it as read. InitializeAsync accepts either the
 * notification object itself or its integer ID; an ID is first fetched from the notification
 * service. Both paths end in ReadNotification. For unread items it asks the service to record the
 * read and, only when the service confirms, sets IsRead and DateRead locally so the bound view
 * updates without a reload.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using GaltaDor.Models;
using GaltaDor.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class AlertDetailViewModel : ViewModelBase
    {
        #region PRIVATE PROPERTIES
        
        private MobileNotification _notification;
        
        #endregion
        
        #region PUBLIC PROPERTIES

        public MobileNotification Notification
        {
            get { return _notification; }
            set
            {
                _notification = value;
                OnPropertyChanged(nameof(Notification));
            }
        }
        
        #endregion
        
        #region COMMANDS

        public ICommand CommandNotificationAction => 
            new Command(() => OnActionTapped());
        
        #endregion
        
        #region CONSTRUCTORS

        public AlertDetailViewModel(JalteTo.Mobile.Core.Services.INavigationService navigationService) : base(navigationService)
        {
            try
            {
                // Stays empty until InitializeAsync supplies a notification or an ID.
                Notification = null;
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
                // The two type tests are independent. Navigation data that is neither type leaves
                // Notification null and the view empty.
                if (navigationData is MobileNotification notification)
                {
                    // ReadNotification and LoadNotificationDetail are async void, so
                    // InitializeAsync returns before the notification is marked read or fetched.
                    ReadNotification(notification);
                }

                if (navigationData is int mobileNotificationID)
                {
                    LoadNotificationDetail(mobileNotificationID);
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
        
        #region HELPERS
        
        private async void ReadNotification(MobileNotification notification)
        {
            try
            {
                Notification = notification;
                
                // Already-read items skip the service call, so reopening a notification sends no
                // second update.
                if (Notification.IsRead == false)
                {
                    var mobileNotificationService = ViewModelLocator.Resolve<IMobileNotificationService>();

                    // The read is recorded against MobileNotificationDetailID, not against the
                    // notification ID used by LoadNotificationDetail to fetch the item.
                    if (await mobileNotificationService.UpdateReadLiveAsync(notification.MobileNotificationDetailID))
                    {
                        Notification.IsRead = true;
                        // DateRead is the device's local time at confirmation, not a value
                        // returned by the service.
                        Notification.DateRead = DateTimeOffset.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        
        private async void LoadNotificationDetail(int mobileNotificationID)
        {
            try
            {
                IsLoading = true;
                
                var service = ViewModelLocator.Resolve<IMobileNotificationService>();

                var item = await service.GetItemLiveAsync(mobileNotificationID);

                if (item != null)
                {
                    Notification = item;
                    // Hands the fetched item on, so a notification opened by ID is marked read the
                    // same way as one passed in directly.
                    ReadNotification(Notification);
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

        private async void OnActionTapped()
        {
            // Nothing happens unless a notification is loaded and carries a transaction type.
            if (IsBusy || Notification == null || Notification.SystemTransactionTypeID == null)
                return;

            try
            {
                IsLoading = true;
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
    }
}
