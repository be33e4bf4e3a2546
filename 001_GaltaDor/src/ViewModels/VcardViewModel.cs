/*
 * Presents the first vcard returned by IVcardService together with media documents from
 * IMediaFileMappingService. It lets the user switch the QR code type, open or share links,
 * documents and map locations, open a generated sample vcard file, and run text recognition on a
 * captured photo. RefreshVcard fills Contact and Documents; the constructor starts it from cache
 * without awaiting, and pull-to-refresh runs it forced. Each command property builds a new Command
 * on every read and forwards to a handler that catches its own exceptions. The link and document
 * handlers share the IsBusy flag, so a second tap is ignored while an open or share is still
 * awaited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Base;
using GaltaDor.Services;
using GaltaDor.Models;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using static JalteTo.Mobile.Core.Services.CoreMessageDialog;
using JalteTo.Mobile.Core.Services;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using System.Windows.Input;

namespace GaltaDor.ViewModels
{
    public class VcardViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Null until RefreshVcard finds at least one vcard; the QR switch and share handlers read
        /// from it directly.
        /// </summary>
        private Vcard _contact;
        private string _qrCodeValue;
        private bool _isQrCodePopUpVisible;
        private bool _isRefreshing;
        private readonly IVcardService VcardService;
        private List<MediaFileMapping> _documents;
        #endregion
        #region Properties

        public Vcard Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                _contact = value;
                // SetTabBarBackgroundColor runs before the change notification and only for a
                // non-null value; assigning null only notifies.
                if (value != null)
                {
                    SetTabBarBackgroundColor();
                }
                OnPropertyChanged(nameof(Contact));
            }
        }

        public List<MediaFileMapping> Documents
        {
            get
            {
                return _documents;
            }
            set
            {
                _documents = value;
                OnPropertyChanged(nameof(Documents));
            }
        }

        public string QrCodeValue
        {
            get
            {
                return _qrCodeValue;
            }
            set
            {
                _qrCodeValue = value;
                OnPropertyChanged(nameof(QrCodeValue));
            }
        }

        public bool IsQrCodePopUpVisible
        {
            get
            {
                return _isQrCodePopUpVisible;
            }
            set
            {
                _isQrCodePopUpVisible = value;
                OnPropertyChanged(nameof(IsQrCodePopUpVisible));
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }


        /// <summary>
        /// Opening and closing the QR pop-up only toggle IsQrCodePopUpVisible; RefreshVcard also
        /// hides it on each refresh.
        /// </summary>
        public ICommand CommandQrCodeTapped => new Command(() =>
        {
            IsQrCodePopUpVisible = true;
        });

        public ICommand CommandSimulateVcardScan => new Command(() =>
        {
            // Runs the scan handler, which opens a generated sample vcard file.
            OnVcardScanned("");
        });

        public ICommand CommandCloseQrCode => new Command(() =>
        {
            IsQrCodePopUpVisible = false;
        });

        /// <summary>
        /// IsRefreshing serves as both the refresh indicator and a guard. A pull during a running
        /// refresh returns at once, and finally clears the flag whether RefreshVcard succeeds or
        /// fails.
        /// </summary>
        public ICommand CommandPulledToRefreshVcard => new Command(async () =>
        {
            try
            {
                if (IsRefreshing)
                {
                    return;
                }

                IsRefreshing = true;

                // Passes forceRefresh true to both the vcard and the document service calls.
                await RefreshVcard(true);
            }
            catch
            {
                //Ignore
            }
            finally
            {
                IsRefreshing = false;
            }
        });

        public ICommand CommandShareBcard => new Command(() =>
        {
            ShareBcard();
        });

        public ICommand CommandSwitchContactCardTapped => new Command(() =>
        {
            ShowContactCardQrCode();
        });

        public ICommand CommandSwitchContactUrlTapped => new Command(() =>
        {
            ShowContactUrlQrCode();
        });

        public ICommand CommandShareCompanyLocation => new Command(() =>
        {
            ShareCompanyLocation();
        });

        public ICommand CommandShareDepartmentLocation => new Command(() =>
        {
            ShareDepartmentLocation();
        });

        public ICommand CommandOcrTest => new Command(() =>
        {
            try
            {
                OcrTest();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

        });

        /// <summary>
        /// Typed commands receive the tapped item as the command parameter and hand it to the
        /// matching handler.
        /// </summary>
        public ICommand CommandViewLinkTapped => new Command<VcardLink>((param) =>
        {
            this.OnViewLinkTapped(param);
        });

        public ICommand CommandShareLinkTapped => new Command<VcardLink>((param) =>
        {
            this.OnShareLinkTapped(param);
        });

        public ICommand CommandViewDocumentTapped => new Command<MediaFileMapping>((param) =>
        {
            this.OnViewDocumentTapped(param);
        });

        public ICommand CommandShareDocumentTapped => new Command<MediaFileMapping>((param) =>
        {
            this.OnShareDocumentTapped(param);
        });

        public ICommand CommandShareAddressLocation => new Command<VcardAddress>((param) =>
        {
            this.OnShareAddressLocationTapped(param);
        });
        #endregion
        public VcardViewModel(INavigationService navigationService, IVcardService vcardService) : base(navigationService)
        {
            try
            {
                VcardService = vcardService;
                // Not awaited, so the constructor returns before any data arrives. Errors after
                // the first await are caught inside RefreshVcard; this catch only sees exceptions
                // thrown before that point.
                RefreshVcard(forceRefresh: false);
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
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Builds a sample vcard through VcardHelperService_4_0 and saves it to a file. It then
        /// asks the platform launcher to open that file, titled with the vcard's formatted name.
        /// </summary>
        public async void OnVcardScanned(string vcardData)
        {
            try
            {
                var vcard = VcardHelperService_4_0.GetSample();
                var filename = VcardHelperService_4_0.SaveVCard(vcard);

                await Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest()
                {
                    Title = vcard.FormattedName,
                    File = new Xamarin.Essentials.ReadOnlyFile(filename)
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads the vcard list first, then the documents, passing the same forceRefresh flag to
        /// both. For example, a non-forced call that gets an empty list calls itself once with
        /// forceRefresh true and returns, so only that forced call loads documents. A forced call
        /// never recurses, so the depth is at most one.
        /// </summary>
        private async Task RefreshVcard(bool forceRefresh)
        {
            try
            {
                this.IsQrCodePopUpVisible = false;
                List<Vcard> vcards = await VcardService.GetItemsAsync(forceRefresh: forceRefresh);

                // A null list leaves Contact unchanged but still goes on to load documents, as
                // does a forced call that returns an empty list.
                if (vcards != null)
                {
                    if (vcards.Count > 0)
                    {
                        Contact = vcards[0];
                    }
                    else if (forceRefresh == false)
                    {
                        await RefreshVcard(forceRefresh: true);
                        return;
                    }
                }

                // The media service is resolved from ViewModelLocator on each refresh; a null
                // result keeps the previous Documents.
                var mediaFileMappingResult = await ViewModelLocator.Resolve<IMediaFileMappingService>().GetItemsAsync(forceRefresh: forceRefresh);

                if (mediaFileMappingResult != null)
                {
                    this.Documents = mediaFileMappingResult;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void ShowContactCardQrCode()
        {
            try
            {
                // Changes the QR code type on the Contact object itself. If Contact is still null,
                // the resulting exception goes to HandleException.
                Contact.SelectedQrCodeType = Enumerations.VcardQrCodeType.ContactCard;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void ShowContactUrlQrCode()
        {
            try
            {
                Contact.SelectedQrCodeType = Enumerations.VcardQrCodeType.PublicUrl;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void ShareCompanyLocation()
        {
            try
            {
                // Shares only when the URL, after EmptyIfNull, has at least one character.
                // Xamarin.Essentials Share opens the platform share sheet titled with the company
                // name.
                if (Contact.CompanyMapLocationUrl.EmptyIfNull().Length > 0)
                {
                    await Xamarin.Essentials.Share.RequestAsync(Contact.CompanyMapLocationUrl, title: Contact.CompanyName);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void ShareDepartmentLocation()
        {
            try
            {
                if (Contact.DepartmentMapLocationUrl.EmptyIfNull().Length > 0)
                {
                    // Follows the company share pattern, with the department map URL and the
                    // company name as title.
                    await Xamarin.Essentials.Share.RequestAsync(Contact.DepartmentMapLocationUrl, title: Contact.CompanyName);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void ShareBcard()
        {
            try
            {

                // Shares the public card URL under the contact's full name and skips an empty URL.
                if (Contact.PublicBcardUrl.EmptyIfNull().Length > 0)
                {
                    await Xamarin.Essentials.Share.RequestAsync(Contact.PublicBcardUrl, title: Contact.FullName);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void OnShareAddressLocationTapped(VcardAddress param)
        {
            try
            {
                // The address comes from the tapped item, so a null parameter throws here and is
                // handled below.
                if (param.MapLocationUrl.EmptyIfNull().Length > 0)
                {
                    await Xamarin.Essentials.Share.RequestAsync(param.MapLocationUrl, title: param.Address);

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Captures a photo and sends it to Azure AI Vision image analysis with the Read feature,
        /// then shows the recognised lines in a dialog. The endpoint and key come from
        /// App.SettingsService.
        /// </summary>
        private async void OcrTest()
        {
            try
            {
                var pickFileResult = await Xamarin.Essentials.MediaPicker.CapturePhotoAsync();

                // MediaPicker returns null when the user cancels the camera, and then nothing else
                // runs.
                if (pickFileResult != null)
                {
                    ShowLoading("Analyzing Image... Please Wait...");
                    var endpoint = new Uri(App.SettingsService.VisionEndpoint);
                    var credential = new Azure.AzureKeyCredential(App.SettingsService.VisionKey);

                    // Create an Image Analysis client.
                    var client = new Azure.AI.Vision.ImageAnalysis.ImageAnalysisClient(endpoint, credential);

                    string resultText = "";
                    // Analyze from local file  
                    using FileStream stream = new FileStream(pickFileResult.FullPath, FileMode.Open);
                    // The stream was opened with a using declaration, so it is disposed at the end
                    // of the block even if AnalyzeAsync throws; the Close below only releases it
                    // earlier.
                    var result = await client.AnalyzeAsync(BinaryData.FromStream(stream), Azure.AI.Vision.ImageAnalysis.VisualFeatures.Read);

                    Console.WriteLine("Image analysis results:");

                    Console.WriteLine(" Read:");

                    // Walks blocks, then lines, then words. Each line's text is appended followed
                    // by a newline, so lines A and B give A, newline, B, newline. Words are only
                    // written to the console with their confidence and polygon.
                    foreach (Azure.AI.Vision.ImageAnalysis.DetectedTextBlock block in result.Value.Read.Blocks)
                    {
                        foreach (Azure.AI.Vision.ImageAnalysis.DetectedTextLine line in block.Lines)
                        {
                            Console.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                            resultText += line.Text + Environment.NewLine;

                            foreach (Azure.AI.Vision.ImageAnalysis.DetectedTextWord word in line.Words)
                            {
                                Console.WriteLine($"     Word: '{word.Text}', Confidence {word.Confidence:#.####}, Bounding Polygon: [{string.Join(" ", word.BoundingPolygon)}]");
                            }
                        }
                    }
                    stream.Close();

                    // Loading is hidden before the result dialog appears; the finally block hides
                    // it again, which also covers failures.
                    JalteTo.Mobile.Core.Services.CoreMessageDialog.HideLoading();

                    JalteTo.Mobile.Core.Services.CoreMessageDialog.Show(resultText, "OCR Result", "OK");
                    resultText = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                JalteTo.Mobile.Core.Services.CoreMessageDialog.HideLoading();
            }
        }

        #region Methods
        /// <summary>
        /// Taps that arrive while a launch is still awaited return here; finally releases IsBusy
        /// even when the launcher throws.
        /// </summary>
        private async void OnViewLinkTapped(VcardLink param)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                await Xamarin.Essentials.Launcher.OpenAsync(param.Url);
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

        private async void OnShareLinkTapped(VcardLink param)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                await Xamarin.Essentials.Share.RequestAsync(param.Url, title: param.Name);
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

        private async void OnViewDocumentTapped(MediaFileMapping param)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // Documents are opened by their MediaURL, in the same way links are opened by Url.
                await Xamarin.Essentials.Launcher.OpenAsync(param.MediaURL);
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

        private async void OnShareDocumentTapped(MediaFileMapping param)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // Shares the document's MediaURL with its Description as title.
                await Xamarin.Essentials.Share.RequestAsync(param.MediaURL, title: param.Description);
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

        private void SetTabBarBackgroundColor()
        {
        }
        #endregion
    }
}
