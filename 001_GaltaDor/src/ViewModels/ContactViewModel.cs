/*
 * Backs a contacts list screen. It loads non-deleted contacts from the contact service into a full
 * list sorted by name, and it shows a second collection that search filtering rebuilds from that
 * full list. Page commands start capture or picking of a business card photo, open the scan result
 * page for a tapped or new contact, switch to multi-select for deletion, and run a sync that
 * uploads pending contacts, downloads from the server and reloads. Several handlers share the
 * inherited IsBusy flag, so a second tap is ignored while one of them runs. GoBackAsync closes
 * selection, the more panel and search, one per call, before it leaves the page.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GaltaDor.Models;
using GaltaDor.Services;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class ContactViewModel : ViewModelBase
    {
        /// <summary>
        /// Used for local deletes and for sync, while LoadContacts resolves the contact service
        /// through ViewModelLocator instead.
        /// </summary>
        private readonly IContactService ContactService;

        private Contact _scannedBusinessCard;
        /// <summary>
        /// Full list of non-deleted contacts. Filtering, selection, discard and delete all read
        /// from it rather than from the displayed collection.
        /// </summary>
        private List<Contact> _allContacts;
        private bool _isRefreshing;
        private bool _isLoadingDataSource;
        private string _searchText;
        private SelectionMode _selectionMode;
        /// <summary>
        /// The collection on screen. Loading and filtering replace it with a new instance, while
        /// InitializeAsync and delete change it in place.
        /// </summary>
        private ObservableCollection<Contact> _contactSource;
        private bool _isPanelMoreVisible;
        private bool _isSearchVisible;

        /// <summary>
        /// LoadContacts is async void and is not awaited here, so both lists start empty and fill
        /// once the service returns. Errors from this setup go to ExceptionHandler rather than
        /// failing construction.
        /// </summary>
        public ContactViewModel(INavigationService navigationService, IContactService contactService) : base(navigationService)
        {
            try
            {
                ContactService = contactService;
                AllContacts = new List<Contact>();
                ContactSource = new ObservableCollection<Contact>();

                LoadContacts();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        #region Properties
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set { _isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); }
        }

        public string SearchText
        {
            get => _searchText;
            set { _searchText = value; OnPropertyChanged(nameof(SearchText)); }
        }

        public bool IsLoadingDataSource
        {
            get => _isLoadingDataSource;
            set { _isLoadingDataSource = value; OnPropertyChanged(nameof(IsLoadingDataSource)); }
        }

        /// <summary>
        /// Raises no change notification. Only FilterContacts reads it, to run one more pass after
        /// the current one ends.
        /// </summary>
        public bool IsPendingDataSourceRefresh { get; set; }

        public SelectionMode SelectionMode
        {
            get => _selectionMode;
            set { _selectionMode = value; OnPropertyChanged(nameof(SelectionMode)); }
        }

        public bool IsPanelMoreVisible
        {
            get => _isPanelMoreVisible;
            set { _isPanelMoreVisible = value; OnPropertyChanged(nameof(IsPanelMoreVisible)); }
        }

        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            set { _isSearchVisible = value; OnPropertyChanged(nameof(IsSearchVisible)); }
        }

        public List<Contact> AllContacts
        {
            get => _allContacts;
            set { _allContacts = value; OnPropertyChanged(nameof(AllContacts)); }
        }

        public ObservableCollection<Contact> ContactSource
        {
            get => _contactSource;
            set { _contactSource = value; OnPropertyChanged(nameof(ContactSource)); }
        }

        /// <summary>
        /// Set to a new source at the start of each sync and passed to the loading popup, so one
        /// cancellation stops both upload and download.
        /// </summary>
        public CancellationTokenSource SyncCancellationTokenSource { get; set; }
        #endregion

        #region Commands
        /// <summary>
        /// Each read of a command property builds a new Command instance around the handler.
        /// </summary>
        public ICommand CommandScanBusinessCard => new Command(() => OnScanBusinessCard(1));

        public ICommand CommandScanBusinessCardV2 => new Command(() => OnScanBusinessCard(2));

        public ICommand CommandPickBusinessCard => new Command(() => OnBusinessCardPicked(1));

        public ICommand CommandPickBusinessCardV2 => new Command(() => OnBusinessCardPicked(2));

        public ICommand CommandContactTapped => new Command<Contact>((contact) => ContactTapped(contact));

        public ICommand CommandContactLongPressed => new Command<Contact>((contact) => ContactLongPressed(contact));

        public ICommand CommandRefreshContacts => new Command(() => LoadContacts());

        public ICommand CommandSearchTextChanged => new Command(() => FilterContacts());

        public ICommand CommandDeleteContacts => new Command(() => OnDeleteSelection());

        public ICommand CommandDiscardSelection => new Command(() => OnDiscardSelection());

        public ICommand CommandNewContact => new Command(() => OnNewContact());

        public ICommand CommandShowHidePanelMore => new Command(() => IsPanelMoreVisible = !IsPanelMoreVisible);

        public ICommand CommandSync => new Command(() => Sync());

        public ICommand CommandShowSearch => new Command(() => ShowHideSearch());
        #endregion

        public Contact ScannedBusinessCard
        {
            get => _scannedBusinessCard;
            set { _scannedBusinessCard = value; OnPropertyChanged(nameof(ScannedBusinessCard)); }
        }

        /// <summary>
        /// Back steps are handled in a fixed order: leave multi-select, then close the more panel,
        /// then hide search, and only if none applied, navigate back. Each step returns, so one
        /// press undoes one layer.
        /// </summary>
        public override async Task GoBackAsync(object parameter = null, bool isAnimated = true)
        {
            try
            {
                if (SelectionMode == SelectionMode.Multiple)
                {
                    OnDiscardSelection();
                    return;
                }
                if (IsPanelMoreVisible)
                {
                    IsPanelMoreVisible = false;
                    return;
                }
                if (IsSearchVisible)
                {
                    ShowHideSearch();
                    return;
                }

                await base.GoBackAsync(parameter, isAnimated);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        public async override Task InitializeAsync(object navigationData)
        {
            try
            {
                // A Contact passed as navigation data is merged into both the full list and the
                // displayed list, so it shows without a reload. Any other data only goes to the
                // base.
                if (navigationData is Contact contact)
                {
                    AllContacts.AddOrReplace(contact);
                    ContactSource.AddOrReplace(contact);
                }

                await base.InitializeAsync(navigationData);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        #region Methods
        private async void OnScanBusinessCard(int version)
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // A null result means no photo was taken, so the busy flag is cleared and no
                // navigation happens.
                var media = await MediaFunctions.TakePhotoAsync_V2(App.SettingsService.LoyaltyMemberID, 1000, 80);
                if (media == null)
                {
                    IsBusy = false;
                    return;
                }

                await NavigateToAsync<ContactScanResultViewModel>(media);

                // IsBusy is cleared before the image is processed, so this view model takes
                // commands again while the resolved ContactScanResultViewModel does that work.
                IsBusy = false;                    
                await ViewModelLocator.Resolve<ContactScanResultViewModel>().ProcessBusinessCardImage();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as OnScanBusinessCard, but the image is picked from the device instead of
        /// taken with the camera.
        /// </summary>
        private async void OnBusinessCardPicked(int version)
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                var media = await MediaFunctions.PickPhotoAsync_V2(App.SettingsService.LoyaltyMemberID, 1000, 80);
                if (media == null)
                {
                    IsBusy = false;
                    return;
                }

                await NavigateToAsync<ContactScanResultViewModel>(media);

                IsBusy = false;
                await ViewModelLocator.Resolve<ContactScanResultViewModel>().ProcessBusinessCardImage();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                IsBusy = false;
            }
        }

        private async void LoadContacts()
        {
            try
            {
                // Asks the service for contacts whose IsDeleted is false, with forceRefresh false.
                var allContacts = await ViewModelLocator.Resolve<IContactService>().GetItemsAsync(forceRefresh: false, whereClauses: x => x.IsDeleted == false);
                if (allContacts != null)
                {
                    // Sorts by FullName and rebuilds the displayed collection from the sorted
                    // list. A null result leaves both lists as they were.
                    AllContacts = allContacts.OrderBy(x => x.FullName).ToList();
                    ContactSource = new ObservableCollection<Contact>(AllContacts);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Cleared whether or not loading succeeded, so refreshing always ends.
                IsRefreshing = false;
            }
        }

        private async void ContactTapped(Contact param)
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // In multi-select a tap only flips the contact's IsSelected and does not navigate.
                // The finally block still clears IsBusy after the early return.
                if(SelectionMode == SelectionMode.Multiple)
                {
                    // Toggle isSelected
                    param.IsSelected = !param.IsSelected;
                    return;
                }

                // Outside multi-select the tapped contact is handed to the scan result page for
                // viewing or editing.
                await NavigateToAsync<ContactScanResultViewModel>(param);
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

        private void ContactLongPressed(Contact contact)
        {
            try
            {
                // A long press only switches the list to multi-select. The pressed contact is not
                // marked selected here.
                SelectionMode = SelectionMode.Multiple;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        private void FilterContacts()
        {
            // IsLoadingDataSource, means the data is still being filtered based on the current searchText
            if (IsLoadingDataSource) 
            {
                // Filter Contacts again after the isLoadingDataSource is set to false
                IsPendingDataSourceRefresh = true;
                return;
            }
            try
            {
                // Set a local variable, so that, will not get affected by any changes while the filtering is being done
                string capturedSearchText = SearchText;
                // Matching uses a sanitized, lower-cased copy. capturedSearchText keeps the raw
                // value so the check below can spot a newer SearchText.
                string searchText = capturedSearchText.SanitizeSearchText().ToLower();
                IsLoadingDataSource = true;

                // For an empty search the displayed list is cleared first, and then refilled with
                // every contact because no filter is applied.
                if (searchText.EmptyIfNull().Length == 0) ContactSource.Clear();

                // Don't assign directly to ContactSource, may cause crash
                var filteredList = AllContacts.AsEnumerable();
                if (searchText.Length > 0)
                {
                    Func<Contact, bool> contactFilter = null;
                    // The branch depends on the text. For example, "ann@" matches email only,
                    // "0412" (all digits) matches mobile or work phone, and "ann" or "+61" (the
                    // plus sign is not a digit) search name, company, department, job title and
                    // email.
                    if (searchText.Contains('@'))
                    {
                        // 3 | Filter contacts based on email
                        contactFilter = x => x.Email.Contains(searchText, StringComparison.CurrentCultureIgnoreCase);
                    }
                    else if (searchText.All(c => char.IsDigit(c)))
                    {
                        // 4 | Filter contacts that matches the current numeric searchText
                        contactFilter = x => x.MobilePhone.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                                            x.WorkPhone.Contains(searchText, StringComparison.CurrentCultureIgnoreCase);
                    }
                    else
                    {
                        // 1 & 2 | Filter contacts that matches the current searchText
                        contactFilter = x => x.FullName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                                           x.Company.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                                           x.Department.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                                           x.JobTitle.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                                           x.Email.Contains(searchText, StringComparison.CurrentCultureIgnoreCase);
                    }

                    // Where and OrderBy are deferred. The filter and the sort by FullName run only
                    // when the new ObservableCollection is built from filteredList, and that build
                    // is skipped when SearchText changed during the pass.
                    filteredList = filteredList.Where(contactFilter).OrderBy(x => x.FullName);
                }

                // Compare if the copy of captured searchText value is identical to searchText value
                // If yes, set IsLoadingDataSource back to false and assign the filteredlist to source
                // Should be identical, just in case the user type/erase extremely fast
                if (capturedSearchText != SearchText) return;
                // Prevent system from crashing by not adding to existing collection but replace it to a new collection
                if (filteredList != null)
                    ContactSource = new ObservableCollection<Contact>(filteredList);
                else
                    ContactSource = new ObservableCollection<Contact>();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Also runs after the early return for a changed SearchText, so the loading flag
                // never stays set. If a call was deferred during this pass, exactly one more pass
                // runs using the current SearchText.
                IsLoadingDataSource = false;
                if (IsPendingDataSourceRefresh) 
                { 
                    IsPendingDataSourceRefresh = false;
                    FilterContacts();
                }
            }
        }


        private async void OnDeleteSelection()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                // Selection is read from the full list, so selected contacts hidden by the current
                // search are deleted too.
                List<Contact> selectedContacts = AllContacts.Where(x => x.IsSelected).ToList();
                // The count fills the {0} placeholder in the translated prompt using N0
                // formatting. For example, 1200 becomes "1,200" in cultures that use a comma group
                // separator.
                int selectedCount = selectedContacts.Count();
                if (selectedCount > 0)
                {
                    // Show Confirm Dialog
                    var isConfirm = await CoreMessageDialog.ConfirmAsync(Translator.Translate("MSG_ConfirmDeleteContacts").Replace("{0}", selectedCount.ToString("N0")));
                    if (isConfirm)
                    {
                        // Delete from database
                        var isDeleted = await ContactService.DeleteContactsLocalAsync(selectedContacts);
                        // Both lists change only when the local delete reports success. Otherwise
                        // the contacts stay and multi-select remains on.
                        if (isDeleted)
                        {
                            // Remove from both lists
                            foreach (var selectedContact in selectedContacts)
                            {
                                AllContacts.Remove(selectedContact);
                                ContactSource.Remove(selectedContact);
                            }
                            // Reset selection mode
                            SelectionMode = SelectionMode.None;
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
                IsBusy = false;
            }
        }

        private void OnDiscardSelection()
        {
            try
            {
                // Leaves multi-select and clears IsSelected on every contact in the full list,
                // including any hidden by the search.
                SelectionMode = SelectionMode.None;

                List<Contact> selectedContacts = AllContacts.Where(x => x.IsSelected).ToList();
                foreach (var selectedContact in selectedContacts)
                {
                    selectedContact.IsSelected = false;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Opens the scan result page with no navigation data, so a new contact can be entered
        /// there.
        /// </summary>
        private async void OnNewContact()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // Go to ContactScanResult for user to enter/edit some info
                await NavigateToAsync<ContactScanResultViewModel>();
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

        private async void Sync()
        {
            // Returns before IsBusy is set when another handler is busy or there is no internet.
            // The check itself shows the message for the second case.
            if (IsBusy || Functions.IsInternetAvailable(displayMessage: true) == false) return;

            try
            {
                IsBusy = true;
                // This will close all action sheet menus
                IsPanelMoreVisible = false;

                // The popup gets the same token source that the service calls receive, so
                // cancelling in the popup cancels the running request.
                SyncCancellationTokenSource = new CancellationTokenSource();
                var popupLoadingViewModelParameter = new PopupLoadingViewModelParameter
                {
                    LoadingText = Translator.Translate("LOADING_SyncingContacts"),
                    CancellationTokenSource = SyncCancellationTokenSource
                };
                // Show popup loader
                await NavigateToModalAsync<PopupLoadingViewModel>(popupLoadingViewModelParameter);

                try
                {
                    // Upload all contacts that was scanned manually by user and has never been uploaded yet
                    var uploadSuccess = await ContactService.UploadAllPendingAsync(cancellationToken: SyncCancellationTokenSource.Token);
                    // A null upload result counts as failure. The popup is closed, the download is
                    // skipped, and the finally block still clears IsBusy.
                    if (uploadSuccess == null)
                    {
                        // Failed to upload
                        CoreMessageDialog.Show(Translator.Translate("MSG_ContactsSyncedFailure"));
                        ViewModelLocator.Resolve<PopupLoadingViewModel>().Close();
                        return;
                    }

                    // Pull down from the server
                    var downloadSuccess = await ContactService.DownloadItemsAsync(clearExisting: true,
                        cancellationToken: SyncCancellationTokenSource.Token);
                    // The download runs only after a non-null upload result. A null download
                    // result gives the same failure message and also closes the popup.
                    if (downloadSuccess == null)
                    {
                        // Failed to download
                        CoreMessageDialog.Show(Translator.Translate("MSG_ContactsSyncedFailure"));
                        ViewModelLocator.Resolve<PopupLoadingViewModel>().Close();
                        return;
                    }

                    ViewModelLocator.Resolve<PopupLoadingViewModel>().Close();

                    // Show Success Message
                    CoreMessageDialog.Show(Translator.Translate("MSG_ContactsSyncedSuccess"));

                    // After success the lists are reloaded from the service. LoadContacts is not
                    // awaited, so IsBusy clears before the reload finishes.
                    LoadContacts();
                }
                catch (OperationCanceledException e)
                {
                    // On cancellation only a log line is written. No failure message is shown, and
                    // the outer handler is not reached.
                    Console.WriteLine($"Operation cancelled by user: {e.Message}");
                }
                catch (Exception)
                {
                    // Any other error closes the popup first, then is rethrown so the outer catch
                    // passes it to ExceptionHandler.
                    ViewModelLocator.Resolve<PopupLoadingViewModel>().Close();
                    throw;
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

        private void ShowHideSearch()
        {
            try
            {
                // Opening or closing search also closes the more panel. The message, sent with
                // this view model as sender, lets a subscriber move focus to or away from the
                // search field.
                IsSearchVisible = !IsSearchVisible;
                IsPanelMoreVisible = false;
                MessagingCenter.Instance.Send(this, "ContactViewModel_FocusUnfocusSearch");
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }
        #endregion
    }
}
