/*
 * Drives the Contacts tab end to end on a simulated phone that PhoneFixture starts and that await
 * using disposes at the end of each test. Tests sign in and tap screen lines. They answer dialogs
 * and pickers, then check the rendered screen text, toasts, vCard files and the local contact
 * service. They also check the contacts held in the fixture's server store. Helpers split the
 * screen text into lines to find a name's row, the numbered tap target above it, or the entry
 * under a field header. The phone is then tapped or typed into by that number. Reads and writes of
 * the server store are made under f.Store.Gate.
 */
#region using

using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GaltaDor.Models;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Services;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;
using Contact = GaltaDor.Models.Contact;

#endregion

namespace GaltaDor.Tests
{
    /// <summary>The Contacts tab, its sync, scanning a business card and the contact detail page (business-card module).</summary>
    public class ContactJobsTests
    {
        #region Jobs

        [Fact]
        public async Task ContactsTabListsSearchesSelectsAndSoftDeletes()
        {
            await using var f = await PhoneFixture.StartAsync();
            await OpenContactsAsync(f);
            // Before any sync the list holds none of the server's contacts.
            Assert.DoesNotContain("DOE", f.Screen());
            await SyncAsync(f, "Contacts have been saved to your device.");
            var names = new[] { "Claire MARTIN", "Emily CLARKE", "Jane DOE", "Ravi DOORGAKANT", "Thabo NKOSI" };
            // Names returns matches in screen order, so this checks the sorting as well as which
            // contacts are there.
            Assert.Equal(names, Names(f, names));
            Assert.DoesNotContain(NotSynced, f.Screen());

            // Search from the "more" panel.
            await f.Act("tap", "(icon F01D9)");
            await f.Act("tap", "Search");
            // Only one contact matches this text; typing empty text next restores the full list
            // for the steps below.
            await f.Act("type", "(Search)", "island");
            Assert.Equal(new[] { "Ravi DOORGAKANT" }, Names(f, names));
            await f.Act("type", "(Search)", "");

            // Long press starts multi-select; discard leaves it and clears the ticks.
            await f.Act("long", "Jane DOE");
            await Tap(f, "Jane DOE");
            Assert.Contains("checkbox: [x]", f.Screen());
            await f.Act("tap", "Discard");
            Assert.DoesNotContain("checkbox", f.Screen());
            await f.Act("long", "Jane DOE");
            Assert.DoesNotContain("checkbox: [x]", f.Screen());

            // Back unwinds the selection, then the panel, then the search.
            await f.Act("tap", "(icon F01D9)");
            await f.Phone.Run("back");
            Assert.DoesNotContain("checkbox", f.Screen());
            Assert.Contains("Sync", f.Screen());
            await f.Phone.Run("back");
            Assert.DoesNotContain("Sync", f.Screen());
            Assert.Contains("(Search)", f.Screen());
            await f.Phone.Run("back");
            Assert.DoesNotContain("(Search)", f.Screen());

            // Delete asks first; Cancel keeps the contacts, Ok removes them.
            await f.Act("long", "Jane DOE");
            await Tap(f, "Jane DOE");
            await Tap(f, "Thabo NKOSI");
            // Delete shows a confirmation dialog first; Answer presses one of its buttons by its
            // text.
            await f.Act("tap", "Delete");
            Assert.Equal("Are you sure you want to delete our contacts?", f.Phone.Dialogs.Single().Message);
            await f.Phone.Answer("Cancel");
            Assert.Contains("Jane DOE", f.Screen());
            await f.Act("tap", "Delete");
            await f.Phone.Answer("Ok");
            Assert.Equal(new[] { "Claire MARTIN", "Emily CLARKE", "Ravi DOORGAKANT" }, Names(f, names));
            Assert.DoesNotContain("checkbox", f.Screen());

            // Soft delete: hidden on the phone after a restart, still on the server until the next sync.
            f.StartPhone();
            await f.Tab("Contacts");
            Assert.DoesNotContain("Jane DOE", f.Screen());
            // Casting to bool? lets a missing IsDeleted count as not deleted; the server learns of
            // the delete only at the next sync.
            Assert.NotEqual(true, (bool?)ServerContact(f, "Jane DOE")["IsDeleted"]);
            await SyncAsync(f, "Contacts have been saved to your device.");
            Assert.True(ServerContact(f, "Jane DOE")["IsDeleted"].GetValue<bool>());
            Assert.True(ServerContact(f, "Thabo NKOSI")["IsDeleted"].GetValue<bool>());
            Assert.Equal(new[] { "Claire MARTIN", "Emily CLARKE", "Ravi DOORGAKANT" }, Names(f, names));
        }

        [Fact]
        public async Task SyncUploadsPendingThenTakesServersList()
        {
            await using var f = await PhoneFixture.StartAsync();
            await OpenContactsAsync(f);

            // While the server refuses the phone's token, a new contact stays pending and sync fails.
            lock (f.Store.Gate) foreach (var token in f.Store.Tokens.Values) token.Revoked = true;
            await f.Act("tap", "(icon F0415)");
            // Entry finds the numbered box under the Name header; the type command writes into it
            // by that number.
            await f.Phone.Run($"type {Entry(f, "Name")} Zara KHAN");
            await f.Act("tap", "Save");
            Assert.Contains(NotSynced, Line(f, "Zara KHAN"));
            await SyncAsync(f, "Contacts not saved, something went wrong and could not save contacts.");
            lock (f.Store.Gate) foreach (var token in f.Store.Tokens.Values) token.Revoked = false;
            // Taking the server's list alone keeps the contact that was never uploaded.
            await ViewModelLocator.Resolve<Services.IContactService>().DownloadItemsAsync();
            Assert.Contains(await ViewModelLocator.Resolve<Services.IContactService>().GetItemsAsync(false, x => x.FullName == "Zara KHAN"), c => !c.IsSynced);

            // Sync: the pending contact goes up, then the server's list replaces the local one.
            await SyncAsync(f, "Contacts have been saved to your device.");
            // After a working sync, the pending contact exists on the server and the list shows
            // all six, none of them marked pending.
            Assert.NotNull(ServerContact(f, "Zara KHAN"));
            Assert.Equal(new[] { "Claire MARTIN", "Emily CLARKE", "Jane DOE", "Ravi DOORGAKANT", "Thabo NKOSI", "Zara KHAN" },
                Names(f, "Claire MARTIN", "Emily CLARKE", "Jane DOE", "Ravi DOORGAKANT", "Thabo NKOSI", "Zara KHAN"));
            Assert.DoesNotContain(NotSynced, f.Screen());
        }

        [Fact]
        public async Task ScannedBusinessCardIsReviewedAndSavedToAppServerAndPhoneBook()
        {
            await using var f = await PhoneFixture.StartAsync();
            // Draws the card's lines into a PNG in the data directory; the returned path is what
            // the gallery picker is answered with.
            var card = DrawCard(f, "card.png", "Nadia Perrin", "Sales Director", "Orchid Trading Ltd",
                "nadia.perrin@orchid.example.com", "Mobile +230 5799 1234", "Tel +230 460 7788");
            await OpenContactsAsync(f);

            await f.Act("tap", "(icon F0415)");
            await f.Act("tap", "Picture Gallery");
            // Picking the image fills the review form from the card's text. The expected values
            // show the last name in capitals and phone numbers with their labels and spaces
            // removed.
            await f.Phone.Answer(card);
            var form = f.Screen();
            foreach (var value in new[] { "Nadia PERRIN", "Sales Director", "Orchid Trading Ltd", "nadia.perrin@orchid.example.com", "+23057991234", "+2304607788" })
                Assert.Contains(": " + value, form);
            await f.Phone.Run($"type {Entry(f, "Department")} Export");
            await f.Act("tap", "Save");

            Assert.Contains("Contact has been saved on your device", f.Phone.Toasts);
            // The phone-book copy is a vCard named after the full name, with the mobile written as
            // a CELL phone.
            Assert.Contains("TEL;TYPE=CELL:+23057991234", File.ReadAllText(Path.Combine(f.DataDirectory, "contacts", "Nadia PERRIN.vcf")));
            var local = (await ViewModelLocator.Resolve<Services.IContactService>().GetItemsAsync(false, x => x.FullName == "Nadia PERRIN")).Single();
            Assert.Equal("Export", local.Department);
            // Both the full picture and its thumbnail are kept with the local contact, and the
            // server copy points at a media URL under the API address.
            Assert.NotEmpty(local.Media_BusinessCardImage.MediaBytes);
            Assert.NotEmpty(local.Media_BusinessCardThumbnail.MediaBytes);
            var posted = ServerContact(f, "Nadia PERRIN");
            Assert.Equal("Export", (string)posted["Department"]);
            Assert.StartsWith(f.ApiUrl + "media/", (string)posted["MediaFileUrl_BusinessCardThumbnail"]);

            // The saved contact opens for editing, its row shows the edit, and its picture opens full screen.
            Assert.Contains("image:", Line(f, "Nadia PERRIN"));
            // Tapping a saved contact opens it in the scan result view for editing.
            await f.Act("tap", "Nadia PERRIN");
            Assert.Contains("(ContactScanResultView)", f.Screen());
            Assert.Contains(": Export", f.Screen());
            await f.Phone.Run($"type {Entry(f, "Job Title")} Export Director");
            await f.Act("tap", "Save");
            Assert.Contains("Export Director", Line(f, "Nadia PERRIN"));

            // A new picture of the saved contact gets its own thumbnail.
            var thumbnail = (string)ServerContact(f, "Nadia PERRIN")["MediaFileUrl_BusinessCardThumbnail"];
            await f.Act("tap", "Nadia PERRIN");
            await f.Act("tap", "Picture Gallery");
            await f.Phone.Answer(DrawCard(f, "card2.png", "Nadia Perrin", "Export Director"));
            await f.Act("tap", "Save");
            Assert.NotEqual(thumbnail, (string)ServerContact(f, "Nadia PERRIN")["MediaFileUrl_BusinessCardThumbnail"]);
            await f.Act("tap", "Nadia PERRIN");
            // Tapping the row's image line opens the picture full screen.
            await f.Act("tap", "image:");
            Assert.Contains("(MediaImageView)", f.Screen());
            Assert.Contains("image: (picture)", f.Screen());
        }

        [Fact]
        public async Task ContactDetailOpensWithContactAndSavesIt()
        {
            await using var f = await PhoneFixture.StartAsync();
            await OpenContactsAsync(f);

            var contact = new Contact { FullName = "Omar HADDAD", Company = "Dune Freight" };
            // Navigation is posted to the phone's main thread; WaitIdleAsync returns once the page
            // is shown.
            f.Phone.MainThread.Post(() => ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<ContactDetailViewModel>(contact));
            await f.Phone.WaitIdleAsync();
            Assert.Contains("(ContactDetailView)", f.Screen());
            Assert.Contains(": Omar HADDAD", f.Screen());
            await f.Phone.Run($"type {Entry(f, "Job Title")} Fleet Manager");
            await f.Act("tap", "Save");

            Assert.Contains("Contact has been saved on your device", f.Phone.Toasts);
            // Saving returns to the contact list.
            Assert.Contains("(ContactView)", f.Screen());
            Assert.Equal("Fleet Manager", (string)ServerContact(f, "Omar HADDAD")["JobTitle"]);
            Assert.True(File.Exists(Path.Combine(f.DataDirectory, "contacts", "Omar HADDAD.vcf")));
        }

        #endregion

        #region Branches

        [Fact]
        public async Task ScanExplainsMissingPictureOfflinePhoneAndUnrecognisedCard()
        {
            await using var f = await PhoneFixture.StartAsync();
            var card = DrawCard(f, "card.png", "Nadia Perrin", "nadia.perrin@orchid.example.com");
            var blank = DrawCard(f, "blank.png");
            await OpenContactsAsync(f);
            await f.Act("tap", "(icon F0415)");

            // Scan with no picture chosen shows a dialog and stops there.
            await f.Act("tap", "Scan");
            Assert.Equal("No image available, Please take a photo of the business card first.", f.Phone.Dialogs.Single().Message);
            await f.Phone.Answer("OK");

            // The network is switched off directly, and finally turns it back on so later steps
            // and tests are online even if an assertion fails.
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                await f.Act("tap", "Picture Gallery");
                await f.Phone.Answer(card);
                Assert.Equal("No internet connection, Business Cards can not be scanned offline.", f.Phone.Dialogs.Single().Message);
                await f.Phone.Answer("OK");
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
            // The offline pick fills nothing into the form.
            Assert.DoesNotContain("Nadia", f.Screen());

            await f.Act("tap", "Take A Picture");
            // A blank white card has no text to recognise.
            await f.Phone.Answer(blank);
            Assert.Equal("Business card not recognized.", f.Phone.Dialogs.Single().Message);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Icon shown on a contact's row while it waits to be uploaded.
        /// </summary>
        private const string NotSynced = "(icon F0164)";

        /// <summary>
        /// Every test signs in as the same test member before opening the tab.
        /// </summary>
        private static async Task OpenContactsAsync(PhoneFixture f)
        {
            await f.SignIn("alex.morgan@example.com", "1234");
            await f.Tab("Contacts");
        }

        /// <summary>
        /// Opens the panel, taps Sync, expects exactly one dialog with the given message, then
        /// dismisses it with Ok.
        /// </summary>
        private static async Task SyncAsync(PhoneFixture f, string message)
        {
            await f.Act("tap", "(icon F01D9)");
            await f.Act("tap", "Sync");
            Assert.Equal(message, f.Phone.Dialogs.Single().Message);
            await f.Phone.Answer("Ok");
        }

        /// <summary>The given names in the order the list shows them.</summary>
        private static string[] Names(PhoneFixture f, params string[] names) =>
            f.Screen().Split('\n').SelectMany(l => names.Where(l.Contains)).ToArray();

        /// <summary>
        /// First screen line that contains the text; First throws if no line does.
        /// </summary>
        private static string Line(PhoneFixture f, string text) => f.Screen().Split('\n').First(l => l.Contains(text));

        /// <summary>Taps the nearest numbered line at or above the text (in multi-select, the contact's checkbox).</summary>
        private static Task Tap(PhoneFixture f, string text)
        {
            var lines = f.Screen().Split('\n');
            // FindIndex gives -1 when the text is absent, so Take(0) leaves no lines and Last
            // throws.
            var at = System.Array.FindIndex(lines, l => l.Contains(text));
            // Numbered lines start with "[n]"; walking back from the text's line finds the
            // checkbox row when the checkbox sits above the name.
            var line = lines.Take(at + 1).Last(l => l.TrimStart().StartsWith("[")).TrimStart();
            // The number between the opening bracket and ']' is what the phone's tap command
            // takes.
            return f.Phone.Run("tap " + line.Substring(1, line.IndexOf(']') - 1));
        }

        /// <summary>The number of the first entry below a field's header.</summary>
        private static string Entry(PhoneFixture f, string header)
        {
            // Lines are trimmed so the header matches whole. A missing header gives IndexOf -1,
            // and since Skip(-1) skips nothing, the search then starts at the top.
            var lines = f.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // Entries show as underscores; the first one after the header is that field's box.
            var line = lines.Skip(lines.IndexOf(header)).First(l => l.Contains("____"));
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        private static JsonObject ServerContact(PhoneFixture f, string fullName)
        {
            // FirstOrDefault gives null when no account holds the name; the lock keeps the read
            // from overlapping server writes.
            lock (f.Store.Gate)
                return f.Store.Accounts.SelectMany(a => a.Contacts.Values).FirstOrDefault(c => (string)c["FullName"] == fullName);
        }

        /// <summary>A business-card picture with the given lines, black on white.</summary>
        private static string DrawCard(PhoneFixture f, string name, params string[] lines)
        {
            // A 1000x600 bitmap with 44-point text. The first baseline is at y=90 and each further
            // line is 85 lower, so the sixth line of a six-line card sits at y=515.
            using var bitmap = new SKBitmap(1000, 600);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.Black, TextSize = 44, IsAntialias = true, Typeface = SKTypeface.FromFamilyName("DejaVu Sans") })
            {
                canvas.Clear(SKColors.White);
                for (int i = 0; i < lines.Length; i++) canvas.DrawText(lines[i], 60, 90 + i * 85, paint);
            }
            // Makes sure the data directory exists before the picture file is created in it.
            Directory.CreateDirectory(f.DataDirectory);
            var path = Path.Combine(f.DataDirectory, name);
            using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }

        #endregion
    }
}
