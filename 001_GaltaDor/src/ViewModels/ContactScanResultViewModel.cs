/*
 * Backs a screen where the user attaches a photo of a business card, has it turned into a contact,
 * reviews the result and saves it. InitializeAsync seeds BusinessCard with either a bare image or
 * an existing contact. The pick and take commands swap the image and then chain straight into
 * ProcessBusinessCardImage. That method hands the contact and image to the resolved IVcardService
 * behind a cancellable loading popup, then replaces BusinessCard on the UI thread and sets
 * HasBeenProcessed. Save stores the contact locally, optionally writes it to the device address
 * book, and navigates back with it. Every command handler checks IsBusy first and returns when it
 * is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;
using GaltaDor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Contact = GaltaDor.Models.Contact;

namespace GaltaDor.ViewModels
{
    /// <summary>
    /// Gets IsBusy, IsLoading and the navigation helpers used below from its base class; the
    /// constructor only forwards the navigation service.
    /// </summary>
    public class ContactScanResultViewModel : ViewModelBase
    {
        #region Private members

        /// <summary>
        /// Backing field for BusinessCard. InitializeAsync and a successful extraction replace it
        /// with a whole new instance, while the photo commands only change its image.
        /// </summary>
        private Contact _businessCard;
        private bool _isScanning;

        #endregion

        #region Public properties

        /// <summary>
        /// Raises a change notification on every set, even when the same instance is assigned
        /// again, so bound views re-read all contact fields whenever extraction replaces the
        /// contact.
        /// </summary>
        public Contact BusinessCard
        {
            get => _businessCard;
            set
            {
                _businessCard = value;
                // The property name is passed as a literal, so renaming the property without
                // changing this string stops bound views from refreshing.
                OnPropertyChanged("BusinessCard");
            }
        }

        /// <summary>
        /// Raises a change notification on every set, like BusinessCard.
        /// </summary>
        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                OnPropertyChanged("IsScanning");
            }
        }

        /// <summary>
        /// True once the contact came from extraction or was passed in ready-made, and false for a
        /// new card that holds only an image. It is a plain auto-property, so bindings are not
        /// notified when it changes.
        /// </summary>
        public bool HasBeenProcessed { get; set; }

        /// <summary>
        /// ProcessBusinessCardImage creates a fresh one on each run and gives it to both the
        /// loading popup and the extraction service, so a cancel issued through the popup reaches
        /// the running request.
        /// </summary>
        public System.Threading.CancellationTokenSource CancellationTokenSource { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of these command properties builds a new Command. The handlers are async void,
        /// so each one catches its own exceptions instead of letting them reach the command.
        /// </summary>
        public ICommand CommandPickPhoto => new Xamarin.Forms.Command(() => PickPhoto());

        public ICommand CommandTakePicture => new Xamarin.Forms.Command(() => TakePicture());

        public ICommand CommandSave => new Xamarin.Forms.Command(() => Save());

        /// <summary>
        /// Unlike the other commands, this lambda awaits a Task-returning method.
        /// ProcessBusinessCardImage catches every exception itself, so nothing escapes the async
        /// lambda.
        /// </summary>
        public ICommand CommandAnalyse => new Xamarin.Forms.Command(async () => await ProcessBusinessCardImage());

        /// <summary>
        /// Tapping the card image opens it full screen, and falls back to the stored image URL when
        /// no image is loaded in memory.
        /// </summary>
        public ICommand CommandBusinessCardImageTapped => new Xamarin.Forms.Command(() => ShowImageFullScreen());

        #endregion

        #region Constructor

        public ContactScanResultViewModel(INavigationService navigationService)
        : base(navigationService)
        {
        }

        #endregion

        #region Lifecycle methods

        /// <summary>
        /// Resets state on every navigation to this screen. A Media argument starts a new,
        /// unprocessed card holding that image. A Contact argument becomes the bound card and is
        /// marked processed. Any other value, including null, leaves an empty Contact with no
        /// image; analysing that card shows the no-image message.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // Cleared before the type checks, so a reused instance never keeps a processed
                // flag or a contact from its previous navigation.
                HasBeenProcessed = false;
                BusinessCard = new Contact();

                if (navigationData is Media media)
                {
                    BusinessCard.Media_BusinessCardImage = media;
                }
                else if (navigationData is Contact contact)
                {
                    BusinessCard = contact;
                    HasBeenProcessed = true;
                }

                return base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                // Logged and then rethrown, unlike the command handlers, so the caller of
                // InitializeAsync still sees the failure.
                ExceptionHandler.LogException(ex);
                throw;
            }
        }

        #endregion

        #region Commands methods

        /// <summary>
        /// Lets the user choose an image from the gallery, tagged with the loyalty member ID and
        /// the size and quality arguments as given. It attaches the image to the current card and
        /// runs extraction on it straight away.
        /// </summary>
        private async void PickPhoto()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                var result = await MediaFunctions.PickPhotoAsync_V2(App.SettingsService.LoyaltyMemberID, 1000, 80);
                // The user cancelled the picker: return without touching the card; the finally
                // block still clears IsBusy.
                if (result == null) return;

                // Only the image is replaced. Fields from an earlier extraction stay on the
                // contact until a new result replaces the whole object, and they also stay when
                // the new extraction fails.
                BusinessCard.Media_BusinessCardImage = result;

                // Must be cleared before the call below. ProcessBusinessCardImage returns at once
                // while IsBusy is true, so without this line the new photo would never be
                // analysed.
                IsBusy = false;

                await ProcessBusinessCardImage();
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
        /// Same flow as PickPhoto, except the image comes from the camera instead of the gallery.
        /// </summary>
        private async void TakePicture()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                var result = await MediaFunctions.TakePhotoAsync_V2(App.SettingsService.LoyaltyMemberID, 1000, 80);
                // The camera was dismissed without a photo: the card is left as it was and the
                // finally block clears IsBusy.
                if (result == null) return;

                BusinessCard.Media_BusinessCardImage = result;

                // Cleared for the same reason as in PickPhoto: the analysis below would otherwise
                // see IsBusy and return without doing anything.
                IsBusy = false;

                await ProcessBusinessCardImage();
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

        [Obsolete("Use ProcessBusinessCardImage() instead", true)]
        private async void AnalyseFile_V2(Media media)
        {
            try
            {
                IsBusy = true;

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Analyzing Image... Please Wait...");

                var endpoint = "https://westeurope.api.cognitive.microsoft.com/";
                var apiKey = "YOUR_FORM_RECOGNIZER_API_KEY";
                var modelId = "prebuilt-businessCard";

                var credential = new AzureKeyCredential(apiKey);
                var client = new DocumentAnalysisClient(new Uri(endpoint), credential);

                Contact bcard = null;

                using (MemoryStream stream = new MemoryStream(media.MediaBytes))
                {
                    try
                    {
                        AnalyzeDocumentOperation operation = await client.AnalyzeDocumentAsync(WaitUntil.Completed, modelId, stream);
                        AnalyzeResult result = operation.Value;

                        if (result.Documents != null && result.Documents.Count > 0)
                        {
                            var document = result.Documents[0];

                            bcard = new Contact();
                            bcard.Media_BusinessCardImage = media;

                            if (document.Fields.TryGetValue("ContactNames", out DocumentField contactNamesField))
                            {
                                string fname = "";
                                string lname = "";

                                if (contactNamesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField contactNameField in contactNamesField.Value.AsList())
                                    {
                                        Console.WriteLine($"Contact Name: ");

                                        if (contactNameField.FieldType == DocumentFieldType.Dictionary)
                                        {
                                            IReadOnlyDictionary<string, DocumentField> contactNameFields = contactNameField.Value.AsDictionary();

                                            if (contactNameFields.TryGetValue("FirstName", out DocumentField firstNameField))
                                            {
                                                if (firstNameField.FieldType == DocumentFieldType.String)
                                                {
                                                    fname = firstNameField.Value.AsString();
                                                    bcard.FirstName = fname;

                                                    Console.WriteLine($"  First Name: '{fname}', with confidence {firstNameField.Confidence}");
                                                }
                                            }

                                            if (contactNameFields.TryGetValue("LastName", out DocumentField lastNameField))
                                            {
                                                if (lastNameField.FieldType == DocumentFieldType.String)
                                                {
                                                    lname = lastNameField.Value.AsString();
                                                    bcard.LastName = lname;

                                                    Console.WriteLine($"  Last Name: '{lname}', with confidence {lastNameField.Confidence}");
                                                }
                                            }
                                        }
                                    }

                                    bcard.FullName = string.Join(" ", fname, lname.ToUpper());
                                }
                            }

                            if (document.Fields.TryGetValue("JobTitles", out DocumentField jobTitlesField))
                            {
                                if (jobTitlesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField jobTitleField in jobTitlesField.Value.AsList())
                                    {
                                        if (jobTitleField.FieldType == DocumentFieldType.String)
                                        {
                                            string jobTitle = jobTitleField.Value.AsString();
                                            bcard.JobTitle = jobTitle;
                                            Console.WriteLine($"Job Title: '{jobTitle}', with confidence {jobTitleField.Confidence}");
                                        }
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("Departments", out DocumentField departmentsField))
                            {
                                if (departmentsField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField departmentField in departmentsField.Value.AsList())
                                    {
                                        if (departmentField.FieldType == DocumentFieldType.String)
                                        {
                                            string department = departmentField.Value.AsString();
                                            bcard.Department = department;
                                            Console.WriteLine($"Department: '{department}', with confidence {departmentField.Confidence}");
                                        }
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("Emails", out DocumentField emailsField))
                            {
                                if (emailsField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField emailField in emailsField.Value.AsList())
                                    {
                                        if (emailField.FieldType == DocumentFieldType.String)
                                        {
                                            string contactEmail = emailField.Value.AsString();
                                            bcard.Email = contactEmail;

                                            bcard.Emails.Add(contactEmail);

                                            Console.WriteLine($"Email: '{contactEmail}', with confidence {emailField.Confidence}");
                                        }
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("Websites", out DocumentField websitesField))
                            {
                                if (websitesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField websiteField in websitesField.Value.AsList())
                                    {
                                        if (websiteField.FieldType == DocumentFieldType.String)
                                        {
                                            string website = websiteField.Value.AsString();
                                            bcard.Website = website;
                                            bcard.Websites.Add(website);
                                            Console.WriteLine($"Website: '{website}', with confidence {websiteField.Confidence}");
                                        }
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("MobilePhones", out DocumentField mobilePhonesField))
                            {
                                if (mobilePhonesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField mobilePhoneField in mobilePhonesField.Value.AsList())
                                    {
                                        string mphone = "";

                                        if (mobilePhoneField.FieldType == DocumentFieldType.PhoneNumber)
                                        {
                                            mphone = mobilePhoneField.Value.AsPhoneNumber();
                                        }
                                        else if (mobilePhoneField.FieldType == DocumentFieldType.String)
                                        {
                                            mphone = mobilePhoneField.Value.AsString();
                                        }
                                        else if (mobilePhoneField.FieldType == DocumentFieldType.Unknown)
                                        {
                                            mphone = mobilePhoneField.Content;
                                        }

                                        bcard.MobilePhone = mphone;

                                        Console.WriteLine($"Mobile phone number: '{mphone}', with confidence {mobilePhoneField.Confidence}");
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("WorkPhones", out DocumentField workPhonesField))
                            {
                                if (workPhonesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField workPhoneField in workPhonesField.Value.AsList())
                                    {
                                        string wphone = "";

                                        if (workPhoneField.FieldType == DocumentFieldType.PhoneNumber)
                                        {
                                            wphone = workPhoneField.Value.AsPhoneNumber();
                                        }
                                        else if (workPhoneField.FieldType == DocumentFieldType.String)
                                        {
                                            wphone = workPhoneField.Value.AsString();
                                        }
                                        else if (workPhoneField.FieldType == DocumentFieldType.Unknown)
                                        {
                                            wphone = workPhoneField.Content;
                                        }

                                        bcard.WorkPhone = wphone;

                                        Console.WriteLine($"Work phone number: '{wphone}', with confidence {workPhoneField.Confidence}");
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("Faxes", out DocumentField faxesField))
                            {
                                if (faxesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField faxField in faxesField.Value.AsList())
                                    {
                                        string fax = "";

                                        if (faxField.FieldType == DocumentFieldType.PhoneNumber)
                                        {
                                            fax = faxField.Value.AsPhoneNumber();
                                        }
                                        else if (faxField.FieldType == DocumentFieldType.String)
                                        {
                                            fax = faxField.Value.AsString();
                                        }
                                        else if (faxField.FieldType == DocumentFieldType.Unknown)
                                        {
                                            fax = faxField.Content;
                                        }

                                        bcard.Fax = fax;

                                        Console.WriteLine($"Fax phone number: '{fax}', with confidence {faxField.Confidence}");
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("Addresses", out DocumentField addressesField))
                            {
                                if (addressesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField addressField in addressesField.Value.AsList())
                                    {
                                        string addr = "";

                                        if (addressField.FieldType == DocumentFieldType.String)
                                        {
                                            addr = addressField.Value.AsString();
                                        }
                                        else if (addressField.FieldType == DocumentFieldType.Address)
                                        {
                                            addr = addressField.Value.AsAddress().StreetAddress;
                                        }

                                        bcard.Address = addr;

                                        Console.WriteLine($"Address: '{addr}', with confidence {addressField.Confidence}");
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("CompanyNames", out DocumentField companyNamesField))
                            {
                                if (companyNamesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField companyNameField in companyNamesField.Value.AsList())
                                    {
                                        if (companyNameField.FieldType == DocumentFieldType.String)
                                        {
                                            string companyName = companyNameField.Value.AsString();
                                            bcard.Company = companyName;
                                            Console.WriteLine($"Company name: '{companyName}', with confidence {companyNameField.Confidence}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    BusinessCard = bcard;
                    HasBeenProcessed = true;
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Public, and also the final step of both photo commands. Guards run in this order: busy,
        /// no contact, no image (shows a dialog), no internet (shows an awaited dialog). After the
        /// guards it creates a new token source, opens the loading popup with it, and calls the
        /// service with the contact, its image and that token source. Every outcome ends in the
        /// finally block, which clears IsBusy.
        /// </summary>
        public async Task ProcessBusinessCardImage()
        {
            try
            {
                if (IsBusy) return;

                // A null card returns silently; only a missing image or missing connectivity
                // produces a message.
                if (BusinessCard == null) return;

                IsBusy = true;

                // Reached when the screen was opened with navigation data that was not a Media and
                // no photo has been picked since.
                if (BusinessCard.Media_BusinessCardImage == null)
                {
                    // This dialog is not awaited, while the offline one below is; in both cases
                    // the method returns and the finally block clears IsBusy.
                    CoreMessageDialog.Show(Translator.Translate("MSG_BcardScanNoImage"), Translator.Translate("MSG_BcardScanNoImage_Title"));
                    return;
                }

                if (!Functions.IsInternetAvailable(false))
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("MSG_BcardScanOffline"), Translator.Translate("MSG_BcardScanOffline_Title"));
                    return;
                }

                // Each run gets its own source, so a token cancelled during an earlier run cannot
                // cancel this one.
                CancellationTokenSource = new System.Threading.CancellationTokenSource();

                // The popup receives the same source that is passed to the service, which is how a
                // cancel in the popup reaches the extraction request.
                var parameter = new PopupLoadingViewModelParameter()
                {
                    CancellationTokenSource = this.CancellationTokenSource,
                    LoadingText = Translator.Translate("LOADING_AnalysingImage")
                };
                // The popup opens before the request starts. The success, not-recognised and error
                // paths below close it explicitly; the cancellation path does not close it in this
                // method.
                await NavigateToModalAsync<PopupLoadingViewModel>(parameter);

                try
                {
                    // The current contact is passed along with its image. A null result means the
                    // service found no card in the image.
                    var result = await ViewModelLocator.Resolve<IVcardService>().ExtractBusinessCardAsync(BusinessCard, BusinessCard.Media_BusinessCardImage, CancellationTokenSource);

                    // Closed before the result is checked, so both the not-recognised path and the
                    // success path leave it dismissed.
                    ViewModelLocator.Resolve<PopupLoadingViewModel>().Close();

                    // Nothing was recognised: the previous contact and HasBeenProcessed keep their
                    // values, and only the dialog is shown.
                    if (result == null)
                    {
                        CoreMessageDialog.Show(Translator.Translate("MSG_OcrBusinessCardNotRecognized"), Translator.Translate("MSG_OcrBusinessCardNotRecognized_Title"));
                        return;
                    }

                    // Queued to the UI thread, so the swap can take effect after this method has
                    // returned and the finally block has already cleared IsBusy.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BusinessCard = result;
                        HasBeenProcessed = true;
                    });
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation from the popup ends here. It writes a console line and shows no
                    // dialog, and BusinessCard keeps its previous value.
                    Console.WriteLine("Operation cancelled by user: " + ex.Message);
                }
                catch (Exception ex)
                {
                    // Closes the popup before rethrowing, so the outer handler reports the error
                    // without the loading overlay still open.
                    ViewModelLocator.Resolve<PopupLoadingViewModel>().Close();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the one rethrown above, is reported through
                // ExceptionHandler instead of propagating to the command.
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Stores the reviewed contact in two places. It first saves it to local storage through
        /// IContactService, passing true as given. If contact-write permission is granted, it then
        /// writes the contact to the phone's address book through the platform
        /// IPhoneContactService. Finally it navigates back, passing the contact.
        /// </summary>
        private async void Save()
        {
            if (IsBusy) return;
            try
            {
                // Sets IsLoading, not IsBusy. The guard above only stops Save while another
                // command holds IsBusy.
                IsLoading = true;

                // The local save runs first, so the contact is kept in app storage even when
                // permission is refused or the write to the phone fails.
                await ViewModelLocator.Resolve<IContactService>().InsertOrReplaceItemLocalAsync(BusinessCard, true);

                var response = await Functions.CheckAndRequestContactWritePermission();

                // A denied or any other non-granted status skips the address book with no message
                // and still navigates back.
                if (response == PermissionStatus.Granted)
                {
                    bool isSuccess = DependencyService.Get<IPhoneContactService>().SaveContactToPhone(BusinessCard);

                    // The toast only reports whether the platform write succeeded; the navigation
                    // below happens either way.
                    if (isSuccess)
                        MessageDialog.Toast(Translator.Translate("TOAST_ContactSaved"));
                    else
                        MessageDialog.Toast(Translator.Translate("TOAST_ContactFailed"));
                }

                // Returns the contact to the previous page, with the second argument passed as
                // given. An exception anywhere above skips this step, so the user stays on this
                // screen after the error is handled.
                await GoBackAsync(BusinessCard, true);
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
        /// Opens the card image in MediaImageViewModel and prefers the Media already held in
        /// memory. A contact without one gets a temporary Media typed as an image, pointing at
        /// MediaFileUrl_BusinessCardImage when that URL is set.
        /// </summary>
        private async void ShowImageFullScreen()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                var media = BusinessCard.Media_BusinessCardImage;
                if (media == null)
                {
                    media = new Media
                    {
                        SystemMediaTypeID = (int)SystemMediaType.Image
                    };

                    // EmptyIfNull makes a null URL behave like an empty one, so in both cases
                    // MediaURL is left unset.
                    if (BusinessCard.MediaFileUrl_BusinessCardImage.EmptyIfNull().Length > 0)
                    {
                        media.MediaURL = BusinessCard.MediaFileUrl_BusinessCardImage;
                    }
                }

                if (media != null)
                {
                    // When the contact has neither an in-memory image nor a stored URL, the viewer
                    // still opens, with a Media that has no URL set.
                    await NavigateToAsync<MediaImageViewModel>(media);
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

        #endregion
    }
}
