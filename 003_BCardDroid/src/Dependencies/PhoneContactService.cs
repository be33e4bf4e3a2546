/*
 * Writes a Contact into the device address book as one new raw contact, using a single
 * ContentResolver batch. The first operation inserts the raw contact. Each later operation inserts
 * one data row linked to it through a back-reference. The name row is always added. The
 * organization, phone, fax, email, website and address rows are added only for non-empty fields.
 * Success returns true. Any exception, including one from a null field, is passed to the exception
 * handler and returns false.
 */
using System;
using System.Collections.Generic;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Util;
using Java.Interop;
using GaltaDor.Models;
using GaltaDor.Services;

[assembly: Xamarin.Forms.Dependency(typeof(BCard.Droid.Dependencies.PhoneContactService))]

namespace BCard.Droid.Dependencies
{
    public class PhoneContactService : IPhoneContactService
    {
        public bool SaveContactToPhone(Contact contact)
        {
            try
            {
                var contentProviderOperations = new List<ContentProviderOperation>();

                // Must stay at index 0: every data row refers back to this operation's result. The
                // null account type and name create a contact not tied to any account.
                ContentProviderOperation.Builder op = ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri);
                _ = op.WithValue("account_type", null);
                _ = op.WithValue("account_name", null);
                contentProviderOperations.Add(op.Build());
                op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                // Back-reference 0 fills raw_contact_id with the id produced by the first
                // operation in this batch.
                op.WithValueBackReference("raw_contact_id", 0);
                op.WithValue("mimetype", "vnd.android.cursor.item/name");
                // The full name is written even when empty; unlike the other fields, it has no
                // length check.
                op.WithValue("data1", contact.FullName);
                contentProviderOperations.Add(op.Build());

                // Length is read without a null check, so a null Company throws and the method
                // returns false.
                if (contact.Company.Length > 0)
                {
                    op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    op.WithValueBackReference("raw_contact_id", 0);
                    op.WithValue("mimetype", "vnd.android.cursor.item/organization");
                    op.WithValue("data1", contact.Company);

                    // Job title and department are stored only inside the organization row, so
                    // they are dropped when Company is empty.
                    if (contact.JobTitle.Length > 0)
                    {
                        op.WithValue("data4", contact.JobTitle);
                    }

                    if (contact.Department.Length > 0)
                    {
                        op.WithValue("data5", contact.Department);
                    }

                    contentProviderOperations.Add(op.Build());
                }

                if (contact.MobilePhone.Length > 0)
                {
                    op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    op.WithValueBackReference("raw_contact_id", 0);
                    op.WithValue("mimetype", "vnd.android.cursor.item/phone_v2");
                    op.WithValue("data1", contact.MobilePhone);
                    // Both values go into the same data2 column, and the later put wins, so the
                    // row ends up with type 2.
                    op.WithValue("data2", 0);
                    op.WithValue("data2", 2); // Type_mobile
                    contentProviderOperations.Add(op.Build());
                }

                if (contact.WorkPhone.Length > 0)
                {
                    op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    op.WithValueBackReference("raw_contact_id", 0);
                    op.WithValue("mimetype", "vnd.android.cursor.item/phone_v2");
                    op.WithValue("data1", contact.WorkPhone);
                    op.WithValue("data2", 0);
                    op.WithValue("data2", 3); // Type_work
                    contentProviderOperations.Add(op.Build());
                }

                if (contact.Fax.Length > 0)
                {
                    op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    op.WithValueBackReference("raw_contact_id", 0);
                    op.WithValue("mimetype", "vnd.android.cursor.item/phone_v2");
                    op.WithValue("data1", contact.Fax);
                    op.WithValue("data2", 0);
                    op.WithValue("data2", 4); // Type_fax
                    contentProviderOperations.Add(op.Build());
                }

                if (contact.Email.Length > 0)
                {
                    op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    op.WithValueBackReference("raw_contact_id", 0);
                    op.WithValue("mimetype", "vnd.android.cursor.item/email_v2");
                    op.WithValue("data1", contact.Email);
                    op.WithValue("data2", 0);
                    op.WithValue("data2", 2); // Type_work
                    contentProviderOperations.Add(op.Build());
                }

                if (contact.Website.Length > 0)
                {    
                    op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    op.WithValueBackReference("raw_contact_id", 0);
                    op.WithValue("mimetype", "vnd.android.cursor.item/website");
                    op.WithValue("data1", contact.Website);
                    contentProviderOperations.Add(op.Build());
                }

                // The whole address is stored as one text value in data1; it is not split into
                // parts.
                if (contact.Address.Length > 0)
                {
                    op = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                    op.WithValueBackReference("raw_contact_id", 0);
                    op.WithValue("mimetype", "vnd.android.cursor.item/postal-address_v2");
                    op.WithValue("data1", contact.Address);
                    op.WithValue("data2", 0);
                    op.WithValue("data2", 2); // Type_work
                    contentProviderOperations.Add(op.Build());
                }

                // All operations are sent together to the contacts authority, so the
                // back-references resolve within this one call.
                Android.App.Application.Context.ContentResolver.ApplyBatch("com.android.contacts", contentProviderOperations);

                contentProviderOperations.Clear();

                return true;
            }
            catch (Exception ex)
            {
                // A failure anywhere, including while building operations, ends here, and nothing
                // is retried.
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.HandleException(ex);
                return false;
            }
        }
    }
}
