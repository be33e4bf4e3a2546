/*
 * End-to-end tests of the loyalty module. Each test starts a fresh PhoneFixture in loyalty mode,
 * signs in the seeded member, and drives the phone through the text drawn on its screen. It then
 * compares what is shown with the server's Store. Helpers read or change the member's account only
 * while holding Store.Gate, because the running server uses the same store. Transaction numbers
 * are picked off the screen text with a regex, so their on-screen order can be compared with the
 * store's order by date. Control properties such as colours and barcode values are read through
 * OnPage on the phone's main thread.
 */
extern alias api;

#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using api::GaltaDor.Api;
using JalteTo.Mobile.Core.Helpers;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

#endregion

namespace GaltaDor.Tests
{
    /// <summary>The loyalty module's jobs: home, transaction history, member QR code, outlets.</summary>
    public class LoyaltyJobsTests
    {
        #region Helpers

        /// <summary>
        /// Every test here starts this way: a new fixture with the loyalty flag, signed in with the
        /// seeded PIN.
        /// </summary>
        private static async Task<PhoneFixture> SignedInAsync()
        {
            var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn("priya.ramsamy@example.com", "2468");
            return f;
        }

        /// <summary>
        /// Looks the account up on every call, so changes made under Gate are always seen.
        /// </summary>
        private static Account Priya(PhoneFixture f) => f.Store.FindByEmail("priya.ramsamy@example.com");

        private static List<string> Newest(PhoneFixture f)
        {
            lock (f.Store.Gate)
            {
                // Transaction numbers sorted newest first, the order the history screen is
                // expected to list them in.
                return Priya(f).Transactions.OrderByDescending(t => t.TransactionDate).Select(t => t.TransactionNo).ToList();
            }
        }

        private static void AddTransaction(PhoneFixture f, decimal amount)
        {
            lock (f.Store.Gate)
            {
                // Dated now, so it sorts ahead of every seeded transaction. Its fixed number lets
                // a test find it on the screen. A negative amount makes it a redemption.
                Priya(f).Transactions.Add(new Transaction { TransactionNo = "TRX-NEW-00001", TransactionDate = DateTimeOffset.Now, Amount = amount, InvoiceAmount = 1000m, OutletDescription = "Caudan Waterfront Store" });
            }
        }

        /// <summary>
        /// Every match runs from the prefix up to the next whitespace, in screen order; for example
        /// "X | TRX-A1 | Rs 5.00" gives "TRX-A1".
        /// </summary>
        private static List<string> Numbers(string screen) => Regex.Matches(screen, @"TRX-\S+").Select(m => m.Value).ToList();

        private static T OnPage<T>(PhoneFixture f, Func<Page, T> what)
        {
            // The page is taken from the current screen first. The function then runs on the main
            // thread, where Xamarin.Forms controls are read.
            var page = f.Phone.CurrentScreen().Page;
            return f.Phone.MainThread.Invoke(() => what(page));
        }

        #endregion

        [Fact]
        public async Task HomeShowsMemberWalletAndLastFiveTransactionsAndRefreshes()
        {
            await using var f = await SignedInAsync();
            var screen = f.Screen();
            List<Transaction> newest;
            lock (f.Store.Gate)
            {
                newest = Priya(f).Transactions.OrderByDescending(t => t.TransactionDate).ToList();
                // N2 gives two decimals with group separators in the current culture; for example,
                // 1234.5 shows as "Rs. 1,234.50".
                Assert.Contains("Rs. " + Priya(f).Balance.ToString("N2"), screen);
            }
            Assert.Contains("(HomeView)", screen);
            Assert.Contains("Hello ,\n  Priya Ramsamy", screen);
            // Home lists only the five newest transactions, in date order.
            Assert.Equal(newest.Take(5).Select(t => t.TransactionNo), Numbers(screen));
            foreach (var t in newest.Take(5))
            {
                // Each row shows the outlet, the number and invoice amount, the local date, and
                // then the signed amount. The sign comes from Amount and the digits from its
                // absolute value, so -20 shows as "- Rs 20.00".
                Assert.Contains($"{t.OutletDescription}\n  {t.TransactionNo} | Rs {t.InvoiceAmount:N2}\n  {t.TransactionDate.ToLocalTime():dd MMM yyyy HH:mm}\n  {(t.Amount >= 0 ? "+" : "-")} Rs {Math.Abs(t.Amount):N2}", screen);
            }

            // earnings in green, redemptions in the label colour
            var labelColour = f.Phone.MainThread.Invoke(() => (Color)Application.Current.Resources["LabelColor"]);
            // Labels starting with a sign followed by " Rs " are the amount labels, one per row,
            // so five are expected.
            var amounts = OnPage(f, page => page.Descendants().OfType<Label>().Where(l => Regex.IsMatch(l.Text ?? "", @"^[+-] Rs ")).Select(l => (l.Text, l.TextColor)).ToList());
            Assert.Equal(5, amounts.Count);
            // At least one redemption must be among them; otherwise the colour check below would
            // never test the label-colour case.
            Assert.Contains(amounts, a => a.Text[0] == '-');
            Assert.All(amounts, a => Assert.Equal(a.Text[0] == '+' ? Color.Green : labelColour, a.TextColor));

            // pull to refresh: a new redemption comes first; a wallet the server does not know shows "Rs. ??"
            AddTransaction(f, -20m);
            // With the wallet id set to 0, the refreshed balance is expected to show as "Rs. ??".
            lock (f.Store.Gate) Priya(f).WalletBalanceID = 0;
            await f.Act("refresh", "(pull to refresh)");
            screen = f.Screen();
            // The new transaction leads and pushes the oldest of the five off, so the remaining
            // four are the previous first four.
            Assert.Equal(new[] { "TRX-NEW-00001" }.Concat(newest.Take(4).Select(t => t.TransactionNo)), Numbers(screen));
            Assert.Contains("- Rs 20.00", screen);
            Assert.Contains("Rs. ??", screen);

            // the member's initials (no picture) open the Profile tab
            await f.Act("tap", "] PR");
            Assert.Contains("*Profile*", f.Screen());
        }

        [Fact]
        public async Task ViewAllShowsTheNewestThirtyAndRefreshes()
        {
            await using var f = await SignedInAsync();
            await f.Act("tap", "View All");
            Assert.Contains("(TransactionHistoryView)", f.Screen());
            // The history opens on a first page of at most thirty, newest first.
            Assert.Equal(Newest(f).Take(30), Numbers(f.Screen()));

            AddTransaction(f, 15m);
            await f.Act("refresh", "(pull to refresh)");
            Assert.Equal(Newest(f).Take(30), Numbers(f.Screen()));
            // A refresh reloads from the server, so the transaction added after the page opened
            // comes first.
            Assert.Equal("TRX-NEW-00001", Numbers(f.Screen())[0]);
        }

        [Fact]
        public async Task HistoryLoadsMoreOnlyAfterAFullPage()
        {
            await using var f = await SignedInAsync();
            await f.Act("tap", "View All");

            // a full page: scrolling to the end loads the next page, which is not full (40 in all)
            await f.Act("tap", "(scroll to the end)");
            // The second page brings every transaction onto the screen. Because that page was
            // short, the scroll action is no longer offered.
            Assert.Equal(Newest(f), Numbers(f.Screen()));
            Assert.DoesNotContain("(scroll to the end)", f.Screen());

            // refresh starts again at the first page; a first page that is not full offers no more
            await f.Act("refresh", "(pull to refresh)");
            // Refresh drops the loaded second page and shows thirty again. That is a full page, so
            // loading more is offered.
            Assert.Equal(30, Numbers(f.Screen()).Count);
            Assert.Contains("(scroll to the end)", f.Screen());
            // Removes 28 entries from index 12 of the stored list, leaving 12 of the 40 (12 + 28 =
            // 40). Those 12 are fewer than a page.
            lock (f.Store.Gate) Priya(f).Transactions.RemoveRange(12, 28);
            await f.Act("refresh", "(pull to refresh)");
            Assert.Equal(12, Numbers(f.Screen()).Count);
            Assert.DoesNotContain("(scroll to the end)", f.Screen());
        }

        [Fact]
        public async Task MemberQrCodeIsTheEncryptedMemberGuid()
        {
            await using var f = await SignedInAsync();
            // The barcode shown on the current page, taken before opening the full-size QR view.
            var small = OnPage(f, page => page.Descendants().OfType<ZXingBarcodeImageView>().Single().BarcodeValue);

            await f.Act("tap", "barcode QR_CODE");
            Assert.Contains("(ProfileQrCodeView)", f.Screen());
            var value = OnPage(f, page => page.Descendants().OfType<ZXingBarcodeImageView>().Single().BarcodeValue);

            Assert.Equal(small, value);
            // The QR value decrypts with the loyalty key to the member's GUID. Guid.Parse fails
            // the test if the plain text is not a GUID.
            Assert.Equal(Priya(f).Member.GUID, Guid.Parse(Encryption_V2.Decrypt(value, Definitions.LoyaltyMemberQrCodeEncryptionKey)));
        }

        [Fact]
        public async Task OutletsListMapAndActions()
        {
            await using var f = await SignedInAsync();
            await f.Tab("Outlets");
            // Opening the tab must raise no dialog.
            Assert.Empty(f.Phone.Dialogs);
            var screen = f.Screen();
            var names = f.Store.Outlets.Select(o => o.Description).OrderBy(n => n).ToList();
            Assert.True(names.All(n => screen.Contains(" | " + n + " | ")), screen);
            // Sorting the names by where each one appears on screen must give the alphabetical
            // list, so the outlets are listed by description.
            Assert.Equal(names, names.OrderBy(n => screen.IndexOf(" | " + n + " | ")));

            await f.Act("tap", "Map View");
            // Map pins are labelled with the same descriptions, in the same alphabetical order.
            Assert.Equal(names, Regex.Matches(f.Screen(), @"pin: ([^,]+),").Select(m => m.Groups[1].Value));
            await f.Act("tap", "List View");

            await f.Act("tap", "Caudan Waterfront Store");
            // Tapping an outlet opens an action sheet with these four buttons, in this order.
            Assert.Equal(new[] { "Visit Website", "View On Map", "Open Navigation", "Cancel" }, f.Phone.Dialogs.Single().Buttons);
            await f.Phone.Answer("Visit Website");
            Assert.Contains(f.Phone.Said, s => s.StartsWith("[browser] https://caudan.shop.example.com"));

            await f.Act("tap", "Caudan Waterfront Store");
            await f.Phone.Answer("Open Navigation");
            // Navigation is handed to the map app with the outlet's latitude and longitude.
            Assert.Contains("[map] navigate to -20.1609, 57.4989", f.Phone.Said);

            await f.Act("tap", "Caudan Waterfront Store");
            await f.Phone.Answer("View On Map");
            // "View On Map" shows the outlet on the in-app map at street zoom 20.
            Assert.Contains("map Street at -20.1609, 57.4989 zoom 20", f.Screen());

            // the pin's info window (a tap on the selected pin) opens navigation
            await f.Act("tap", "pin: Grand Baie");
            await f.Act("tap", "pin: Grand Baie");
            // Navigation starts only on the second tap; the first tap on the pin does not start
            // it.
            Assert.Contains("[map] navigate to -20.0131, 57.5802", f.Phone.Said);
        }

        [Fact]
        public async Task OutletWithoutWebsiteOrGpsSaysSo()
        {
            await using var f = await SignedInAsync();
            // An outlet with neither a website nor coordinates, added before the tab loads so that
            // the list includes it.
            lock (f.Store.Gate) f.Store.Outlets.Add(new Outlet { Description = "Airport Kiosk", Address = "Plaisance" });
            await f.Tab("Outlets");
            Assert.Empty(f.Phone.Dialogs);

            // This seeded outlet has no website, so "Visit Website" shows a message instead of
            // opening the browser.
            await f.Act("tap", "Curepipe Market Kiosk");
            await f.Phone.Answer("Visit Website");
            Assert.Equal("No website available", f.Phone.Dialogs.Single().Message);
            await f.Phone.Answer("OK");

            foreach (var action in new[] { "View On Map", "Open Navigation" })
            {
                await f.Act("tap", "Airport Kiosk");
                await f.Phone.Answer(action);
                Assert.Equal("GPS location is not available", f.Phone.Dialogs.Single().Message);
                await f.Phone.Answer("OK");
            }
            // Neither refused action may reach the map app.
            Assert.DoesNotContain(f.Phone.Said, s => s.StartsWith("[map]"));

            await f.Act("tap", "Map View");
            // Four pins are expected; the added outlet has no coordinates, so it gets none.
            Assert.Equal(4, Regex.Matches(f.Screen(), "pin: ").Count);
        }
    }
}
