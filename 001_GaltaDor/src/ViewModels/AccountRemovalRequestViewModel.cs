/*
 * Drives the account removal request form. It loads the removal reasons when the view appears,
 * copies the chosen reason's ID into a request object created at construction, and sends that
 * request through the removal service. Picking a reason is the only way the request gets a
 * ReasonID, and ValidateData refuses to send while that ID is null. On a non-null reply the user
 * sees a translated confirmation, the request is dropped, and the view navigates back. Discard
 * drops the request and navigates back without sending anything.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using static GaltaDor.Enumerations;
using GaltaDor.Models;
using GaltaDor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GaltaDor.Helpers;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class AccountRemovalRequestViewModel : ViewModelBase
    {
        #region PRIVATE PROPERTIES

        /// <summary>
        /// Created in the constructor and filled in through SelectedReason. Set to null once the
        /// request has been sent or discarded.
        /// </summary>
        private AccountRemovalRequest _accountRemovalRequest;

        private ObservableCollection<Reason> _reasons;

        private Reason _selectedReason;

        #endregion

        #region SERVICES

        private readonly IAccountRemovalRequestService? AccountRemovalRequestService;

        private readonly IReasonService? ReasonService;

        #endregion

        #region PUBLIC PROPERTIES

        public AccountRemovalRequest? AccountRemovalRequest
        {
            get { return _accountRemovalRequest; }
            set
            {
                _accountRemovalRequest = value;
                OnPropertyChanged(nameof(AccountRemovalRequest));
            }
        }

        public ObservableCollection<Reason>? Reasons
        {
            get { return _reasons; }
            set
            {
                _reasons = value;
                OnPropertyChanged(nameof(Reasons));
            }
        }

        public Reason? SelectedReason
        {
            get => _selectedReason;
            set
            {
                _selectedReason = value;
                OnPropertyChanged(nameof(SelectedReason));
                // Writes through to the request, so the reason picked in the view is what gets
                // sent. The null-conditional turns a cleared selection into a null ReasonID, which
                // ValidateData then rejects.
                AccountRemovalRequest.ReasonID = value?.ReasonID;
            }
        }

        #endregion

        #region COMMANDS

        public ICommand CommandSend =>
            new Command(() => OnSendTapped());

        public ICommand CommandDiscard =>
            new Command(() => OnDiscardTapped());

        #endregion

        #region CONSTRUCTORS

        public AccountRemovalRequestViewModel(INavigationService navigationService,
            IAccountRemovalRequestService? accountRemovalRequestService,
            IReasonService? reasonService) : base(navigationService)
        {
            try
            {
                AccountRemovalRequestService = accountRemovalRequestService;
                ReasonService = reasonService;
                // Created here so that SelectedReason has an object to write into before any
                // reason is picked.
                AccountRemovalRequest = new AccountRemovalRequest();
            }

            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        #region INHERITED METHODS

        public override void OnViewAppearing()
        {
            try
            {
                base.OnViewAppearing();
                // LoadReasons is async void, so it is started rather than awaited. Its own
                // failures go to ExceptionHandler and never reach this catch.
                LoadReasons();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion

        #region HELPER METHODS

        private async void OnSendTapped()
        {
            if (IsBusy)
                return;
            try
            {
                IsLoading = true;

                // Returning from inside the try still runs the finally, so IsLoading is cleared
                // after a failed validation.
                if (!ValidateData())
                    return;

                // A null reply is treated as failure. This handler shows no message for it, and
                // the user stays on the form and can try again.
                var request = await AccountRemovalRequestService.InsertOrUpdateItemLiveAsync(AccountRemovalRequest);

                if (request != null)
                {
                    // The dialog is awaited before navigating, so the confirmation appears on this
                    // screen and the user leaves only after dismissing it.
                    await CoreMessageDialog.ShowAsync(Translator.Translate(Constants.MSG_AccountRemovalRequestCompleted),
                        "", "OK");

                    AccountRemovalRequest = null;

                    await GoBackAsync(null, true);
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
        
        private async void OnDiscardTapped()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                AccountRemovalRequest = null;
                await GoBackAsync();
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
        /// Checks only the reason. When none is picked it shows a message built from the translated
        /// "Reason" and "IsRequired" keys and returns false.
        /// </summary>
        private bool ValidateData()
        {
            try
            {
                if (AccountRemovalRequest.ReasonID == null)
                {
                    CoreMessageDialog.Show($"{Translator.Translate("Reason")} {Translator.Translate("IsRequired")}", "", "OK");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        private async void LoadReasons()
        {
            try
            {
                IsLoading = true;

                // An empty list is assigned first, so the picker is cleared while the fetch runs
                // and stays empty if the service returns null or throws.
                Reasons = new ObservableCollection<Reason>();

                // Asks only for reasons of the account-removal type.
                List<Reason>? items = await ReasonService.GetItemsLiveAsync(SystemReasonType.AccountRemovalRequest);

                if (items != null)
                    Reasons = new ObservableCollection<Reason>(items);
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
