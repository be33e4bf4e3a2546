/*
 * Loads the loyalty transaction history in pages of DefaultTake items from ILoyaltyMemberService
 * and exposes it as a bindable collection. RefreshData is the single loading path. A forced call
 * or an empty list fetches from offset zero and replaces the collection; otherwise it fetches the
 * page after the items already held and merges it in. OnViewAppearing, InitializeAsync, the
 * refresh command and the load-more command all call it, and IsBusy drops calls that overlap a
 * running load. RemainingItemsThreshold is 5 while full pages keep arriving and -1 once a short
 * page shows the end.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GaltaDor.Services;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class TransactionHistoryViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Stays null until the first successful load; OnViewAppearing and CommandLoadMore treat
        /// null the same as an empty list.
        /// </summary>
        private ObservableCollection<Models.LoyaltyTransactionHistory> _transactions;
        private int _remainingItemsThreshold;
        private readonly ILoyaltyMemberService LoyaltyMemberService;
        private bool _isRefreshingTransactions;
        #endregion

        #region Properties
        public const int DefaultRemainingItemsThreshold = 5;
        /// <summary>
        /// Page size for every request; a page shorter than this marks the end of the history.
        /// </summary>
        public const int DefaultTake = 30;

        public ObservableCollection<Models.LoyaltyTransactionHistory> Transactions
        {
            get
            {
                return _transactions;
            }
            set
            {
                _transactions = value;
                OnPropertyChanged(nameof(Transactions));
            }
        }

        /// <summary>
        /// Each read builds a new Command that forces a reload from offset zero; RefreshData clears
        /// IsRefreshingTransactions when it finishes.
        /// </summary>
        public ICommand CommandRefresh => new Command(() =>
        {
            RefreshData(true);
        });

        public ICommand CommandLoadMore => new Command(() =>
        {
            try
            {
                // Fewer than DefaultTake items held means the first page was already short, so
                // there is nothing more to fetch. For example, 12 held returns here, while 30 held
                // goes on to request skip 30, take 30.
                if (Transactions == null || Transactions.Count < DefaultTake)
                {
                    return;
                }


                RefreshData(false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        });

        public int RemainingItemsThreshold {
            get
            {
                return _remainingItemsThreshold;
            }
            set
            {
                _remainingItemsThreshold = value;
                OnPropertyChanged(nameof(RemainingItemsThreshold));
            }
        }

        public bool IsRefreshingTransactions {
            get
            {
                return _isRefreshingTransactions;
            }
            set
            {
                _isRefreshingTransactions = value;
                OnPropertyChanged(nameof(IsRefreshingTransactions));
            }
        }
        #endregion


        public TransactionHistoryViewModel(INavigationService navigationService, ILoyaltyMemberService loyaltyMemberService) : base(navigationService)
        {
            try
            {
                LoyaltyMemberService = loyaltyMemberService;
                // Starting from null makes the first OnViewAppearing trigger a load, and -1 keeps
                // paging off until a full page arrives.
                Transactions = null;
                RemainingItemsThreshold = -1;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }


        #region Methods
        /// <summary>
        /// Only a boolean true forces a reload; false, null or any other value leaves the list
        /// alone. RefreshData is not awaited, so this returns before the data arrives.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                if (navigationData is bool)
                {
                    bool forceRefresh = (bool)navigationData;
                    if (forceRefresh)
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


        /// <summary>
        /// Because it is async void, callers cannot await it and it handles its own failures. Any
        /// call made while IsBusy is set is dropped, including a forced one.
        /// </summary>
        public async void RefreshData(bool forceRefresh = false)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // The offset is the number of items already held, so a non-forced call with 30
                // loaded asks for skip 30.
                int skip = 0;
                if (forceRefresh == false && Transactions != null && Transactions.Count > 0)
                {
                    skip = Transactions.Count;
                }

                if (skip == 0)
                {
                    RemainingItemsThreshold = -1;
                }

                List<Models.LoyaltyTransactionHistory> transactionsResult = await LoyaltyMemberService.GetTransactionHistoryAsync(skip, take: DefaultTake);

                if (transactionsResult != null)
                {
                    if (skip == 0)
                    {
                        Transactions = new ObservableCollection<Models.LoyaltyTransactionHistory>(transactionsResult);
                    }
                    else
                    {
                        foreach (Models.LoyaltyTransactionHistory transaction in transactionsResult)
                        {
                            // Later pages are merged item by item into the existing collection
                            // through AddOrReplace, not swapped in as a new collection.
                            Transactions.AddOrReplace(transaction);
                        }
                    }

                    // With 30 held, a next page of 12 gives 42 items and a threshold of -1; a full
                    // page of 30 keeps the threshold at 5.
                    if (transactionsResult.Count < DefaultTake)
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
                // Both flags are reset on success, failure and null results alike, so the refresh
                // indicator stops and the next call is accepted.
                IsBusy = false;
                IsRefreshingTransactions = false;
            }

        }

        public override void OnViewAppearing()
        {
            try
            {
                // Loads only when nothing is held yet, so returning to the page keeps the pages
                // already loaded.
                if (Transactions == null || Transactions.Count == 0)
                {
                    RefreshData(forceRefresh: true);
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows to the caller instead of passing the exception to
                // HandleException as the other methods here do.
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }


        #endregion
    }
}
