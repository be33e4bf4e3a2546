/*
 * Keeps contacts in the local SQLite database, attaches their business-card image and thumbnail
 * Media rows, and searches contacts locally or on the server. Every local write sets IsSynced to
 * false and clears SyncedAt, so GetItemsNotSyncedAsync later returns those rows, soft-deleted ones
 * included. Once the server accepts them, UpdateLocalItemsAfterSync sets the flags back on the
 * contacts and their media. Writes take App.LocalDatabase.Semaphore before opening a transaction
 * and release it in finally. Both searches pick the fields to match from the shape of the search
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using GaltaDor.Models;
using GaltaDor.Services;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using System.Threading;
using System.Linq.Expressions;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Services;
using static GaltaDor.Enumerations;
using SQLite;
using JalteTo.Mobile.Core.Models;

namespace GaltaDor.Services
{
    public class ContactService : BaseDataService<Contact>, IContactService
    {
        public ContactService(IRequestProvider requestProvider)
            : base(requestProvider, "api/contact", true, false)
        {
        }

        #region "Get from Local DB"

        /// <summary>
        /// Runs the base query, then looks up each contact's image and thumbnail in the Media table
        /// by the stored GUIDs through the synchronous Connection. A GUID with no matching row
        /// leaves that property null. This costs two queries per contact, and an empty result skips
        /// the lookups.
        /// </summary>
        public override async Task<List<Contact>> GetItemsLocalAsync(Expression<Func<Contact, bool>> whereClauses = null)
        {
            try
            {
                List<Contact> items = await base.GetItemsLocalAsync(whereClauses);

                if (items.Any())
                {
                    items = items.Select(x =>
                    {
                        x.Media_BusinessCardImage = App.LocalDatabase.Connection.Table<Media>().Where(media => media.GUID == x.MediaFileGUID_BusinessCardImage).FirstOrDefault();
                        x.Media_BusinessCardThumbnail = App.LocalDatabase.Connection.Table<Media>().Where(media => media.GUID == x.MediaFileGUID_BusinessCardThumbnail).FirstOrDefault();
                        return x;
                    }).ToList();
                }

                return items;
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown to the caller, the same outer pattern used by
                // every public method in this class.
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        #endregion

        #region "Create or Update locally"

        /// <summary>
        /// Saves the contact and its media in one transaction while holding the semaphore. The
        /// media rows are written before the contact, so the GUID links stored on the contact are
        /// already set when it is written.
        /// </summary>
        public override async Task InsertOrReplaceItemLocalAsync(Contact item, bool autoSync = false)
        {
            try
            {
                try
                {
                    await App.LocalDatabase.Semaphore.WaitAsync();

                    await App.LocalDatabase.ConnectionAsync.RunInTransactionAsync((transaction) =>
                    {
                        try
                        {
                            item.IsSynced = false;
                            item.SyncedAt = null;

                            if (item.Media_BusinessCardImage != null)
                            {
                                // An image whose GUID differs from the stored one is a new image.
                                bool isNewImage = item.MediaFileGUID_BusinessCardImage != item.Media_BusinessCardImage.GUID;

                                // The image row is written on every save, even an unchanged one,
                                // and the contact now points at its GUID. For example, stored GUID
                                // A and image GUID B give isNewImage true, and the link moves to
                                // B.
                                item.MediaFileGUID_BusinessCardImage = item.Media_BusinessCardImage.GUID;
                                transaction.InsertOrReplace(item.Media_BusinessCardImage);

                                // A thumbnail is generated only when there is an image with bytes
                                // and no thumbnail was supplied, or the stored one belongs to an
                                // earlier image. Without an image, neither media row is written.
                                if ((item.Media_BusinessCardThumbnail == null || isNewImage && item.Media_BusinessCardThumbnail.GUID == item.MediaFileGUID_BusinessCardThumbnail) && item.Media_BusinessCardImage.MediaBytes != null)
                                {
                                    // && binds tighter than ||, so the test above reads as (no
                                    // thumbnail, or a new image whose thumbnail GUID still equals
                                    // the stored link) and bytes present. With stored link T, a
                                    // new image and a thumbnail whose GUID is T, a fresh thumbnail
                                    // is made. A thumbnail with any other GUID takes the else
                                    // branch.
                                    Media thumbnail = MediaFunctions.GenerateThumbnail(App.SettingsService.LoyaltyMemberID, item.Media_BusinessCardImage.MediaBytes, item.Media_BusinessCardImage.FileExtension);
                                    // When generation returns null, the contact keeps whatever
                                    // thumbnail and link it already had.
                                    if (thumbnail != null)
                                    {
                                        item.Media_BusinessCardThumbnail = thumbnail;
                                        item.MediaFileGUID_BusinessCardThumbnail = thumbnail.GUID;
                                        transaction.InsertOrReplace(item.Media_BusinessCardThumbnail);
                                    }
                                }
                                else if (item.Media_BusinessCardThumbnail != null)
                                {
                                    // A supplied thumbnail is written and linked like the image.
                                    item.MediaFileGUID_BusinessCardThumbnail = item.Media_BusinessCardThumbnail.GUID;
                                    transaction.InsertOrReplace(item.Media_BusinessCardThumbnail);
                                }
                            }

                            transaction.InsertOrReplace(item);
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // A failure inside the transaction is rolled back and passed to
                            // ExceptionHandler.HandleException; it is not rethrown from this
                            // block.
                            transaction.Rollback();
                            ExceptionHandler.HandleException(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Released in finally, so a failed write does not leave other callers waiting
                    // on the semaphore.
                    App.LocalDatabase.Semaphore.Release();
                }

                // The live sync is started only after the local write has finished and the
                // semaphore has been released.
                if (autoSync)
                {
                    InsertOrUpdateItemLive(item);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        #endregion

        #region "Sync from Local to Live"

        /// <summary>
        /// Reads the Contact table directly rather than through the base query, and without taking
        /// the semaphore. It takes every row whose IsSynced is false, which includes contacts
        /// soft-deleted by DeleteContactsLocalAsync. Media are attached the same way as in
        /// GetItemsLocalAsync.
        /// </summary>
        public override async Task<List<Contact>> GetItemsNotSyncedAsync()
        {
            try
            {
                List<Contact> items = await App.LocalDatabase.ConnectionAsync.Table<Contact>()
                    .Where(x => x.IsSynced == false).ToListAsync();

                if (items.Any())
                {
                    items = items.Select(x =>
                    {
                        x.Media_BusinessCardImage = App.LocalDatabase.Connection.Table<Media>().Where(media => media.GUID == x.MediaFileGUID_BusinessCardImage).FirstOrDefault();
                        x.Media_BusinessCardThumbnail = App.LocalDatabase.Connection.Table<Media>().Where(media => media.GUID == x.MediaFileGUID_BusinessCardThumbnail).FirstOrDefault();
                        return x;
                    }).ToList();
                }

                return items;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Marks the server's copies as synced and writes them, with their image and thumbnail
        /// Media, over the local rows in one transaction. Only liveItems is written.
        /// </summary>
        public override async Task UpdateLocalItemsAfterSync(List<Contact> localItems, List<Contact> liveItems)
        {
            try
            {
                await App.LocalDatabase.Semaphore.WaitAsync();

                //mark all items as synced
                liveItems = liveItems.Select(x =>
                    {
                        x.IsSynced = true;
                        x.SyncedAt = DateTimeOffset.Now;
                        return x;
                    }).ToList();

                // The media are gathered from the same objects just flagged, so a contact without
                // an image or a thumbnail adds nothing to these lists.
                List<Media> syncedMediaBusinessCardImages = liveItems.Where(x => x.Media_BusinessCardImage != null)
                    .Select(x =>
                    {
                        x.Media_BusinessCardImage.IsSynced = true;
                        x.Media_BusinessCardImage.SyncedAt = DateTimeOffset.Now;
                        return x.Media_BusinessCardImage;
                    }).ToList();

                List<Media> syncedMediaBusinessCardThumbnails = liveItems.Where(x => x.Media_BusinessCardThumbnail != null)
                    .Select(x =>
                    {
                        x.Media_BusinessCardThumbnail.IsSynced = true;
                        x.Media_BusinessCardThumbnail.SyncedAt = DateTimeOffset.Now;
                        return x.Media_BusinessCardThumbnail;
                    }).ToList();

                // UpdateAll updates existing rows by primary key, so a live item or media row with
                // no local counterpart is not inserted here.
                await App.LocalDatabase.ConnectionAsync.RunInTransactionAsync((transaction) =>
                {
                    try
                    {
                        //update all
                        transaction.UpdateAll(liveItems);

                        //media (business card image)
                        transaction.UpdateAll(syncedMediaBusinessCardImages);

                        //media (business card thumbnail)
                        transaction.UpdateAll(syncedMediaBusinessCardThumbnails);

                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        // Failures are handled and rolled back here, not rethrown to the caller.
                        ExceptionHandler.HandleException(e);
                        transaction.Rollback();
                    }
                });
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
            finally
            {
                App.LocalDatabase.Semaphore.Release();
            }
        }

        #endregion

        #region "Search Local/Live"

        /// <summary>
        /// Picks fields from the raw text. Any '@' searches Email only; text made only of digits
        /// searches MobilePhone and WorkPhone; anything else searches FullName, Company,
        /// Department, JobTitle and Email. So "555" hits the phones, but "555-0100" contains '-'
        /// and goes to the text fields. An empty string passes the All(char.IsDigit) test and lands
        /// in the phone branch.
        /// </summary>
        public async Task<List<Contact>> SearchLocalAsync(string searchText)
        {
            try
            {
                Expression<Func<Contact, bool>> whereClauses = null;
                if (searchText.Contains('@'))
                {
                    whereClauses = x => x.Email.Contains(searchText);
                }
                else if (searchText.All(char.IsDigit))
                {
                    whereClauses = x => x.MobilePhone.Contains(searchText) || x.WorkPhone.Contains(searchText);
                }
                else
                {
                    whereClauses = x => x.FullName.Contains(searchText) || x.Company.Contains(searchText) || x.Department.Contains(searchText) || x.JobTitle.Contains(searchText) || x.Email.Contains(searchText);
                }

                // Calls the base query, not this class's override, so results come back without
                // Media_BusinessCardImage or Media_BusinessCardThumbnail attached.
                return await base.GetItemsLocalAsync(whereClauses);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Server-side version of SearchLocalAsync with the same input rules. "%25" is the
        /// URL-encoded '%', so "ann" is sent as FullName:like:'%25ann%25' and the server matches
        /// '%ann%'. The text itself goes with its quotes doubled and URL-escaped, so it stays one
        /// value of the filter and of the query string. The module is LoyaltyMemberContact, not the
        /// type name, and results are sorted by FullName.
        /// </summary>
        public async Task<List<Contact>> SearchLiveAsync(string searchText, int? per_page = null, int? page = null)
        {
            try
            {
                string criteria = "";
                // The branch is chosen on the raw searchText, while only the sanitized, escaped
                // text goes into the criteria.
                string text = Uri.EscapeDataString(searchText.SanitizeSearchText());
                if (searchText.Contains('@'))
                {
                    criteria = "Email:like:'%25" + text + "%25'";
                }
                else if (searchText.All(char.IsDigit))
                {
                    criteria = "MobilePhone:like:'%25" + text + "%25':or:WorkPhone:like:'%25" + text + "%25'";
                }
                else
                {
                    criteria = "FullName:like:'%25" + text + "%25':or:Email:like:'%25" + text + "%25':or:Company:like:'%25" + text + "%25':or:JobTitle:like:'%25" + text + "%25':or:Department:like:'%25" + text + "%25'";
                }

                // GenericService wraps the criteria and adds its active filter. If sanitizing
                // leaves "555" unchanged, the request carries
                // criteria=IsActive:equals:1:and:(MobilePhone:like:'%25555%25':or:WorkPhone:like:'%25555%25')
                // on the LoyaltyMemberContact search endpoint.
                return await ViewModelLocator.Resolve<IGenericService>().GetItemsLiveAsync_Search<Contact>(criteria, per_page, page, sort_by: "FullName", moduleName: "LoyaltyMemberContact");
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        #endregion

        #region "Delete Local"

        /// <summary>
        /// Soft delete: rows stay in the table with IsDeleted set, the offline delete time and the
        /// member ID of the deleter, and are flagged unsynced so the next sync sends them. Returns
        /// true only when the transaction reached Commit; a failure handled inside it returns
        /// false.
        /// </summary>
        public async Task<bool> DeleteContactsLocalAsync(List<Contact> contactsToDelete)
        {
            bool success = false;

            try
            {
                await App.LocalDatabase.Semaphore.WaitAsync();

                foreach (Contact contact in contactsToDelete)
                {
                    contact.IsDeleted = true;
                    contact.DeletedDateOffline = DateTimeOffset.Now;
                    contact.DeletedBy = App.SettingsService.LoyaltyMemberID;
                    contact.IsSynced = false;
                    contact.SyncedAt = null;
                }

                await App.LocalDatabase.ConnectionAsync.RunInTransactionAsync((transaction) =>
                {
                    try
                    {
                        transaction.UpdateAll(contactsToDelete);
                        transaction.Commit();
                        // Set after Commit, so the captured flag stays false if UpdateAll or
                        // Commit throws.
                        success = true;
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.HandleException(e);
                        transaction.Rollback();
                    }
                });
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
            finally
            {
                App.LocalDatabase.Semaphore.Release();
            }

            return success;
        }

        #endregion
    }
}
