/*
 * Stores business-contact cards in the local SQLite database and reads them back together with
 * their addresses, phones and links. It also extracts contact details from a photographed business
 * card using the Azure Document Intelligence prebuilt business-card model. Writes go through
 * InsertRangeLocalAsync, which holds the database semaphore and a single transaction while it
 * saves each card and its child rows. The read overrides call the base query and then fill each
 * card's child lists by VcardID. ExtractBusinessCardAsync sends an image URL or image bytes to the
 * service on a worker thread and copies the recognized fields into the Contact it is given.
 */
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;
using Plugin.Media.Abstractions;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaDor.Models;
using GaltaDor.ViewModels;

namespace GaltaDor.Services
{
    public class VcardService : BaseDataService<Vcard>, IVcardService
    {
        /// <summary>
        /// The base class receives the "api/Vcard" path and two flags; this constructor adds no
        /// state of its own.
        /// </summary>
        public VcardService(IRequestProvider requestProvider) : base(requestProvider, "api/Vcard", false, false)
        {

        }

        /// <summary>
        /// Saves cards and their child rows in one transaction while holding
        /// App.LocalDatabase.Semaphore, so other code waiting on that semaphore cannot write at the
        /// same time. InsertOrReplace works by primary key, so a card or child already stored with
        /// the same key is overwritten rather than duplicated. Child rows are written as given, so
        /// each one's VcardID must already match its parent, because the read methods gather
        /// children by that column.
        /// </summary>
        public override async Task InsertRangeLocalAsync(List<Vcard> items, bool clearExisting = false)
        {
            try
            {
                // The finally block below releases the semaphore after the transaction, whether it
                // commits or throws, so a failed batch does not block later writers.
                await App.LocalDatabase.Semaphore.WaitAsync();

                // RunInTransactionAsync commits only if the callback finishes. An exception from
                // any insert rolls back the whole batch, including the table drops.
                await App.LocalDatabase.ConnectionAsync.RunInTransactionAsync((tran) =>
                {
                    if (clearExisting)
                    {
                        // With clearExisting, all four tables are dropped and recreated, which
                        // wipes every stored card, address, phone and link, not just those in
                        // items. With an empty items list this leaves four empty tables.
                        tran.DropTable<Vcard>();
                        tran.DropTable<VcardAddress>();
                        tran.DropTable<VcardPhone>();
                        tran.DropTable<VcardLink>();

                        tran.CreateTable<Vcard>();
                        tran.CreateTable<VcardAddress>();
                        tran.CreateTable<VcardPhone>();
                        tran.CreateTable<VcardLink>();
                    }

                    items.ForEach(x =>
                    {
                        tran.InsertOrReplace(x);

                        // Null child lists are skipped, so a card without addresses, phones or
                        // links still saves. Child rows already stored for that card are never
                        // deleted here unless the tables were cleared.
                        if (x.Addresses != null)
                        {
                            x.Addresses.ForEach(y =>
                            {
                                tran.InsertOrReplace(y);
                            });
                        }
                        if (x.Phones != null)
                        {
                            x.Phones.ForEach(y =>
                            {
                                tran.InsertOrReplace(y);
                            });
                        }
                        if (x.Links != null)
                        {
                            x.Links.ForEach(y =>
                            {
                                tran.InsertOrReplace(y);
                            });
                        }
                    });
                });

            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
            finally
            {
                App.LocalDatabase.Semaphore.Release();
            }
        }

        /// <summary>
        /// Runs the base query for matching cards, then fills each card's Addresses, Phones and
        /// Links from the local tables by VcardID. The child reads use the synchronous Connection
        /// at three queries per card, so 20 cards cost 60 child queries after the main one.
        /// </summary>
        public override async Task<List<Vcard>> GetItemsLocalAsync(System.Linq.Expressions.Expression<Func<Vcard, bool>> whereClauses = null)
        {
            try
            {
                var result = await base.GetItemsLocalAsync(whereClauses);

                var mediaService = ViewModelLocator.Resolve<IMediaFileMappingService>();
                mediaService.GetItemsAsync();

                result.ForEach(x =>
                {
                    // Each list is replaced by a fresh query result, so child objects already on
                    // the card are discarded. A card with no stored children gets empty lists, not
                    // null.
                    x.Addresses = App.LocalDatabase.Connection.Table<VcardAddress>().Where(y => y.VcardID == x.VcardID).ToList();
                    x.Phones = App.LocalDatabase.Connection.Table<VcardPhone>().Where(y => y.VcardID == x.VcardID).ToList();
                    x.Links = App.LocalDatabase.Connection.Table<VcardLink>().Where(y => y.VcardID == x.VcardID).ToList();
                });

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Synchronous counterpart of GetItemsLocalAsync, with the same per-card child loading and
        /// the same log-and-rethrow handling.
        /// </summary>
        public override List<Vcard> GetItemsLocal(System.Linq.Expressions.Expression<Func<Vcard, bool>> whereClauses = null)
        {
            try
            {
                var result = base.GetItemsLocal(whereClauses);

                result.ForEach(x =>
                {
                    x.Addresses = App.LocalDatabase.Connection.Table<VcardAddress>().Where(y => y.VcardID == x.VcardID).ToList();
                    x.Phones = App.LocalDatabase.Connection.Table<VcardPhone>().Where(y => y.VcardID == x.VcardID).ToList();
                    x.Links = App.LocalDatabase.Connection.Table<VcardLink>().Where(y => y.VcardID == x.VcardID).ToList();
                });

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sends a business-card image to the prebuilt business-card model and copies the
        /// recognized fields onto bcard. It returns bcard when at least one document is recognized,
        /// and null otherwise, including when media has neither a URL nor bytes. The analysis runs
        /// inside Task.Run. Cancellation surfaces as an OperationCanceledException that is rethrown
        /// without logging.
        /// </summary>
        public async Task<Contact> ExtractBusinessCardAsync(Contact bcard, Media media, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                // The same token is passed to Task.Run, so a token that is already cancelled
                // before the worker starts cancels the task without contacting the service.
                var token = cancellationTokenSource.Token;
                Contact returnResult = null;

                await Task.Run(() =>
                {
                    // The endpoint and key are read from the settings service, and a new client is
                    // built on every call.
                    string endpoint = App.SettingsService.DocumentIntelligenceEndpoint;
                    string apiKey = App.SettingsService.DocumentIntelligenceKey;
                    var modelId = "prebuilt-businessCard";
                    AzureKeyCredential credential = new AzureKeyCredential(apiKey);

                    DocumentAnalysisClient client = new DocumentAnalysisClient(new Uri(endpoint), credential);
                    Azure.AI.FormRecognizer.DocumentAnalysis.AnalyzeDocumentOperation operation = null;
                    AnalyzeResult result = null;

                    // A non-empty MediaURL takes precedence over MediaBytes, and in that case the
                    // service fetches the image from the URI itself. With neither, operation stays
                    // null and the method returns null.
                    if (media.MediaURL.EmptyIfNull().Length > 0)
                    {
                        Uri businessCardUri = new Uri(media.MediaURL);

                        // WaitUntil.Completed blocks this worker thread until the service has
                        // finished analysing, so Value is available immediately.
                        operation = client.AnalyzeDocumentFromUri(WaitUntil.Completed, modelId, businessCardUri);
                        result = operation.Value;
                    }
                    else if (media.MediaBytes != null && media.MediaBytes.Length > 0)
                    {
                        // Create a MemoryStream from the image data
                        using (var stream = new MemoryStream(media.MediaBytes))
                        {
                            // The stream is consumed during the call, which completes before the
                            // using block disposes it.
                            operation = client.AnalyzeDocument(WaitUntil.Completed, modelId, stream);
                        }
                    }


                    // The service calls above take no token, so a cancel requested while they run
                    // is noticed only here, once the result is back. ThrowIfCancellationRequested
                    // then ends the task as cancelled.
                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }


                    if (operation != null)
                    {
                        result = operation.Value;

                        // Only the first recognized document is used; any further documents in the
                        // result are ignored.
                        if (result.Documents != null && result.Documents.Count > 0)
                        {
                            var document = result.Documents[0];

                            // The image is attached to bcard only when a document was found.
                            bcard.Media_BusinessCardImage = media;


                            // ContactNames is a list of name dictionaries. firstName and lastName
                            // carry over between entries, so with several names each part ends up
                            // as the last value found for it. FullName joins the parts with the
                            // family name upper-cased: "John" and "Doe" give "John DOE", and no
                            // name parts give a single space.
                            if (document.Fields.TryGetValue("ContactNames", out DocumentField contactNamesField))
                            {
                                var firstName = "";
                                var lastName = "";
                                if (contactNamesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField contactName in contactNamesField.Value.AsList())
                                    {
                                        Console.WriteLine($"Contact Name: ");

                                        if (contactName.FieldType == DocumentFieldType.Dictionary)
                                        {
                                            IReadOnlyDictionary<string, DocumentField> contactNameFields = contactName.Value.AsDictionary();

                                            if (contactNameFields.TryGetValue("FirstName", out DocumentField firstNameField))
                                            {
                                                if (firstNameField.FieldType == DocumentFieldType.String)
                                                {
                                                    var firstNameValue = firstNameField.Value.AsString();
                                                    firstName = firstNameValue;
                                                    bcard.FirstName = firstNameValue;
                                                    // Each accepted value is also written to the console
                                                    // together with the confidence score the service
                                                    // reports.
                                                    Console.WriteLine($"  First Name: '{firstNameValue}', with confidence {firstNameField.Confidence}");
                                                }
                                            }

                                            if (contactNameFields.TryGetValue("LastName", out DocumentField lastNameField))
                                            {
                                                if (lastNameField.FieldType == DocumentFieldType.String)
                                                {
                                                    var lastNameValue = lastNameField.Value.AsString();
                                                    lastName = lastNameValue;
                                                    bcard.LastName = lastNameValue;
                                                    Console.WriteLine($"  Last Name: '{lastNameValue}', with confidence {lastNameField.Confidence}");
                                                }
                                            }
                                        }
                                    }
                                }
                                bcard.FullName = string.Join(" ", firstName, lastName.ToUpper());
                            }

                            // Each string entry overwrites the single JobTitle property, so bcard
                            // keeps the last job title in the list.
                            if (document.Fields.TryGetValue("JobTitles", out DocumentField jobTitleField))
                            {
                                if (jobTitleField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField jobTitle in jobTitleField.Value.AsList())
                                    {
                                        if (jobTitle.FieldType == DocumentFieldType.String)
                                        {
                                            var jobTitleValue = jobTitle.Value.AsString();
                                            bcard.JobTitle = jobTitleValue;
                                            Console.WriteLine($"Job Title: '{jobTitleValue}', with confidence {jobTitle.Confidence}");
                                        }
                                    }
                                }
                            }

                            // Department follows the same rule and keeps the last string entry.
                            if (document.Fields.TryGetValue("Departments", out DocumentField departmentField))
                            {
                                if (departmentField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField department in departmentField.Value.AsList())
                                    {
                                        if (department.FieldType == DocumentFieldType.String)
                                        {
                                            var departmentValue = department.Value.AsString();
                                            bcard.Department = departmentValue;
                                            Console.WriteLine($"Department: '{departmentValue}', with confidence {department.Confidence}");
                                        }
                                    }
                                }
                            }

                            // Email keeps only the last address, while every address is appended
                            // to Emails. Emails must already be a non-null list on bcard, and
                            // entries it held before are kept.
                            if (document.Fields.TryGetValue("Emails", out DocumentField emailField))
                            {
                                if (emailField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField email in emailField.Value.AsList())
                                    {
                                        if (email.FieldType == DocumentFieldType.String)
                                        {
                                            var emailValue = email.Value.AsString();
                                            bcard.Email = emailValue;
                                            bcard.Emails.Add(emailValue);
                                            Console.WriteLine($"Email: '{emailValue}', with confidence {email.Confidence}");
                                        }
                                    }
                                }
                            }

                            // Website and Websites follow the same rule as Email and Emails.
                            if (document.Fields.TryGetValue("Websites", out DocumentField websiteField))
                            {
                                if (websiteField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField website in websiteField.Value.AsList())
                                    {
                                        if (website.FieldType == DocumentFieldType.String)
                                        {
                                            var websiteValue = website.Value.AsString();
                                            bcard.Website = websiteValue;
                                            bcard.Websites.Add(websiteValue);
                                            Console.WriteLine($"Website: '{websiteValue}', with confidence {website.Confidence}");
                                        }
                                    }
                                }
                            }
                            // Access the extracted information (e.g., mobile phones)
                            if (document.Fields.TryGetValue("MobilePhones", out DocumentField mobilePhonesField))
                            {
                                if (mobilePhonesField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField mobilePhone in mobilePhonesField.Value.AsList())
                                    {
                                        var mobilePhoneValue = "";
                                        // Phone entries are read by type. A PhoneNumber field
                                        // gives its phone-number value, a String field its text,
                                        // and an Unknown field its raw Content. Any other type
                                        // leaves the empty string, which still overwrites
                                        // MobilePhone.
                                        if (mobilePhone.FieldType == DocumentFieldType.PhoneNumber)
                                        {
                                            mobilePhoneValue = mobilePhone.Value.AsPhoneNumber();
                                        }
                                        else if (mobilePhone.FieldType == DocumentFieldType.String)
                                        {
                                            mobilePhoneValue = mobilePhone.Value.AsString();
                                        }
                                        else if (mobilePhone.FieldType == DocumentFieldType.Unknown)
                                        {
                                            mobilePhoneValue = mobilePhone.Content;
                                        }

                                        bcard.MobilePhone = mobilePhoneValue;
                                        Console.WriteLine($"Mobile phone number: '{mobilePhoneValue}', with confidence {mobilePhone.Confidence}");
                                    }
                                }
                            }

                            // WorkPhones and Faxes use the same three-way type handling as
                            // MobilePhones. Each entry overwrites the previous one, so WorkPhone
                            // and Fax hold the last entry.
                            if (document.Fields.TryGetValue("WorkPhones", out DocumentField workPhoneField))
                            {
                                if (workPhoneField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField workPhone in workPhoneField.Value.AsList())
                                    {
                                        var workPhoneValue = "";
                                        if (workPhone.FieldType == DocumentFieldType.PhoneNumber)
                                        {
                                            workPhoneValue = workPhone.Value.AsPhoneNumber();
                                        }
                                        else if (workPhone.FieldType == DocumentFieldType.String)
                                        {
                                            workPhoneValue = workPhone.Value.AsString();
                                        }
                                        else if (workPhone.FieldType == DocumentFieldType.Unknown)
                                        {
                                            workPhoneValue = workPhone.Content;
                                        }

                                        bcard.WorkPhone = workPhoneValue;
                                        Console.WriteLine($"Work phone number: '{workPhoneValue}', with confidence {workPhone.Confidence}");
                                    }
                                }
                            }

                            if (document.Fields.TryGetValue("Faxes", out DocumentField faxPhoneField))
                            {
                                if (faxPhoneField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField faxPhone in faxPhoneField.Value.AsList())
                                    {
                                        var faxPhoneValue = "";
                                        if (faxPhone.FieldType == DocumentFieldType.PhoneNumber)
                                        {
                                            faxPhoneValue = faxPhone.Value.AsPhoneNumber();
                                        }
                                        else if (faxPhone.FieldType == DocumentFieldType.String)
                                        {
                                            faxPhoneValue = faxPhone.Value.AsString();
                                        }
                                        else if (faxPhone.FieldType == DocumentFieldType.Unknown)
                                        {
                                            faxPhoneValue = faxPhone.Content;
                                        }

                                        bcard.Fax = faxPhoneValue;
                                        Console.WriteLine($"Fax phone number: '{faxPhoneValue}', with confidence {faxPhone.Confidence}");
                                    }
                                }
                            }

                            // An Address-typed entry contributes only its StreetAddress, so the
                            // other parts of a structured address are not copied. Any other type
                            // gives an empty string, and the last entry wins.
                            if (document.Fields.TryGetValue("Addresses", out DocumentField addressField))
                            {
                                if (addressField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField address in addressField.Value.AsList())
                                    {
                                        string addressValue = "";
                                        if (address.FieldType == DocumentFieldType.String)
                                        {
                                            addressValue = address.Value.AsString();
                                        }
                                        else if (address.FieldType == DocumentFieldType.Address)
                                        {
                                            addressValue = address.Value.AsAddress().StreetAddress;
                                        }
                                        bcard.Address = addressValue;
                                        Console.WriteLine($"Address: '{addressValue}', with confidence {address.Confidence}");
                                    }
                                }
                            }

                            // Company keeps the last string entry in CompanyNames.
                            if (document.Fields.TryGetValue("CompanyNames", out DocumentField companyField))
                            {
                                if (companyField.FieldType == DocumentFieldType.List)
                                {
                                    foreach (DocumentField company in companyField.Value.AsList())
                                    {
                                        if (company.FieldType == DocumentFieldType.String)
                                        {
                                            var companyValue = company.Value.AsString();
                                            bcard.Company = companyValue;
                                            Console.WriteLine($"Company name: '{companyValue}', with confidence {company.Confidence}");
                                        }
                                    }
                                }
                            }


                            // bcard is returned only from this branch, so an analysis that finds
                            // no documents returns null even though the service call succeeded.
                            returnResult = bcard;
                        }
                    }
                }, token);

                // Checked again after the worker finishes, so a cancel requested after the inner
                // check still stops a result from being returned.
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

                return returnResult;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is rethrown without logging, so callers can tell a user cancel
                // apart from a real failure.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bad endpoint, key or image, is logged before being
                // rethrown.
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
