extern alias api;

#region using

using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GaltaDor.ViewModels;
using Xamarin.Forms;
using Xunit;

#endregion

namespace GaltaDor.Tests
{
    /// <summary>Log in, guest, sign out; alerts, notification tap, About and theme.</summary>
    public class SessionAndAlertsJobsTests
    {
        #region Helpers

        private const string Priya = "priya.ramsamy@example.com";

        /// <summary>
        /// Finds the store account whose member has this e-mail; Single throws when none or several
        /// match, so a missing account fails the test at once.
        /// </summary>
        private static api::GaltaDor.Api.Account Account(PhoneFixture f, string email) => f.Store.Accounts.Single(a => a.Member.Email == email);

        /// <summary>
        /// Counts matching lines, not occurrences: for the three lines "a a", "b" and "a", the
        /// count of "a" is 2, because a line that matches twice still counts once.
        /// </summary>
        private static int Count(string text, string part) => text.Split('\n').Count(l => l.Contains(part));

        #endregion

        [Fact]
        public async Task LogInOpensTheShellWithTheMembersDatabaseAndSurvivesARestart()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn("+230 5252 0002", "2468");

            // The pattern requires Home marked with asterisks as the current tab, followed by the
            // other four tabs, each with a number, in exactly this order.
            Assert.Matches(@"\*Home\*  \[\d+\] Alerts  \[\d+\] Outlets  \[\d+\] Profile  \[\d+\] About", f.Screen());
            Assert.Contains("Priya Ramsamy", f.Screen());
            Assert.Empty(f.Phone.Toasts);   // online from the start: no "You are offline"
            // The local database file is named after the member's GUID, so each member who signs
            // in on the device gets a separate file.
            var database = Path.Combine(f.DataDirectory, "files", Account(f, Priya).Member.GUID + "-MainDatabase.db");
            Assert.Equal(database, f.Phone.MainThread.Invoke(() => App.LocalDatabase.Connection.DatabasePath));
            Assert.True(File.Exists(database));

            App.LocalDatabase = null;   // what the end of the app's process does
            // Relaunching on the same data directory must reopen Home and the same file; because
            // LocalDatabase was cleared first, the path check can pass only if the new launch
            // opened the file again.
            f.StartPhone(loyalty: true);
            Assert.Contains("(HomeView)", f.Screen());
            Assert.Equal(database, f.Phone.MainThread.Invoke(() => App.LocalDatabase.Connection.DatabasePath));
        }

        [Fact]
        public async Task LogInRefusesWithTheDialogOfEachServerAnswerAndAsksForMissingFieldsAndANewPin()
        {
            await using var f = await PhoneFixture.StartAsync();
            // Each entry holds the identifier, the PIN and a fragment of the expected dialog, and
            // the trailing number is the HTTP status the server answers; an identifier may be an
            // e-mail or, as in the first test, a mobile number.
            var refusals = new[]
            {
                (Priya, "9999", "Incorrect email or mobile number"),                 // 401
                ("nobody@example.com", "1234", "User not found!"),                  // 404
                ("marc.leblanc@example.com", "1111", "has been  disabled"),         // 403
                ("sofia.nair@example.com", "2222", "Registration in Review."),      // 426
                ("kevin.appadoo@example.com", "4444", "Temporary PIN has expired"), // 408
            };
            foreach (var (identifier, pin, message) in refusals)
            {
                await f.SignIn(identifier, pin);
                // Single also proves that each refusal raises exactly one dialog; answering OK
                // clears it, so the next attempt starts with none.
                Assert.Contains(message, f.Phone.Dialogs.Single().Message);
                await f.Phone.Answer("OK");
                Assert.Contains("(LoginView)", f.Screen());
            }
            // No refused attempt may leave a server session behind.
            Assert.Empty(f.Store.Sessions);

            // Empty fields are reported as messages on the login screen rather than in a dialog.
            await f.SignIn("", "");
            Assert.Contains("Username is required", f.Screen());
            Assert.Contains("Password is required", f.Screen());

            // This account signs in but is sent to the set-initial-PIN page instead of the shell.
            await f.SignIn("lina.chen@example.com", "5678");
            Assert.Contains("(SetInitialPinView)", f.Screen());
        }

        [Fact]
        public async Task GuestGetsTheShellWithoutDataAndClosedFeaturesOfferAnAccount()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.Act("tap", "Continue As Guest");
            Assert.Contains("Hello, Guest Account", f.Screen());
            // A guest gets no local database file at all.
            Assert.Empty(Directory.GetFiles(Path.Combine(f.DataDirectory, "files"), "*.db"));

            await f.Act("tap", "View All");
            Assert.Equal("This feature is not available for Guest Account.", f.Phone.Dialogs.Single().Message);
            // Cancel keeps the guest where it was; the Yes answer below takes the other path of
            // the same dialog, to sign-up.
            await f.Phone.Answer("Cancel");

            await f.Tab("Alerts");
            Assert.DoesNotContain("Loyalty Team", f.Screen());

            await f.Tab("Home");
            await f.Act("tap", "barcode");
            Assert.Equal("This feature is not available for Guest Account.", f.Phone.Dialogs.Single().Message);
            await f.Phone.Answer("Yes");
            Assert.Contains("(SignUpView)", f.Screen());
        }

        [Fact]
        public async Task SignOutClosesTheServerSessionRemovesTheDeviceAndStartsAtLogin()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn(Priya, "2468");
            // The session is captured before sign-out so that its logout date and bearer token can
            // be checked afterwards.
            var session = f.Store.Sessions.Values.Single();
            Assert.Single(f.Store.Installations);

            await f.Tab("Profile");
            await f.Act("tap", "Sign Out");
            await f.Phone.Answer("Ok");
            Assert.Contains("(LoginView)", f.Screen());
            Assert.NotNull(session.LogoutDate);
            // Sign-out also deletes the device's push installation and drops the local database.
            Assert.Empty(f.Store.Installations);
            Assert.Null(App.LocalDatabase);
            // Calling the inbox endpoint directly with the old token proves the server closed the
            // session, not just that the app forgot it.
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, f.ApiUrl + "api/MobileNotification/Mobile/Inbox") { Content = new StringContent("{}", null, "application/json") };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.Token);
                Assert.Equal(HttpStatusCode.Unauthorized, (await http.SendAsync(request)).StatusCode);
            }
            // A restart after sign-out must not restore the session.
            f.StartPhone(loyalty: true);
            Assert.Contains("(LoginView)", f.Screen());

            // The shell's own sign-out command (AppShellViewModel; no view binds it).
            await f.SignIn(Priya, "2468");
            // The command runs on the main thread because it navigates; WaitIdleAsync then lets
            // the navigation finish before the screen is read.
            f.Phone.MainThread.Invoke(() => ((AppShellViewModel)Application.Current.MainPage.BindingContext).CommandLogout.Execute(null));
            await f.Phone.WaitIdleAsync();
            Assert.Contains("(LoginView)", f.Screen());
            // Both sessions, the one closed from Profile and this one, must now have a logout
            // date.
            Assert.All(f.Store.Sessions.Values, s => Assert.NotNull(s.LogoutDate));
        }

        [Fact]
        public async Task AlertsListNewestFirstLoadMoreOpenAndMarkAllAsRead()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn(Priya, "2468");
            var alerts = Account(f, Priya).Notifications;
            var newest = alerts.OrderByDescending(n => n.NotificationDateTime).ToList();

            await f.Tab("Alerts");
            var screen = f.Screen();
            // The first load shows 30 alerts, 8 of them unread with a dot each; the end-of-list
            // tap loads 6 more, for 36.
            Assert.Equal(30, Count(screen, "Loyalty Team"));
            Assert.Equal(8, Count(screen, "(dot)"));
            // Comparing the screen positions of the two newest subjects checks the newest-first
            // order.
            Assert.True(screen.IndexOf(newest[0].Subject) < screen.IndexOf(newest[1].Subject));

            await f.Act("tap", "end of the list");
            Assert.Equal(36, Count(f.Screen(), "Loyalty Team"));

            var unread = newest.First(n => !n.IsRead);
            // Opening the newest unread alert marks it read in the store, so after going back the
            // dot count falls from 8 to 7.
            await f.Act("tap", unread.Subject);
            Assert.Contains("(AlertDetailView)", f.Screen());
            Assert.Contains(unread.Content, f.Screen());
            Assert.True(unread.IsRead);
            await f.Phone.Run("back");
            Assert.Equal(7, Count(f.Screen(), "(dot)"));

            await f.Act("tap", "Mark All as Read");
            // Mark All as Read sets every alert of the account in the store to read and clears all
            // dots.
            Assert.All(alerts, n => Assert.True(n.IsRead));
            Assert.Equal(0, Count(f.Screen(), "(dot)"));
        }

        [Fact]
        public async Task NotificationTapOpensTheAlertOfTheDeviceRegisteredAtLogin()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn(Priya, "2468");
            var member = Account(f, Priya).Member;
            var installation = f.Store.Installations.Values.Single();
            // The installation made at login carries two tags, the second being the member's GUID.
            Assert.Equal(new[] { "00000000-0000-0000-0000-000000000000", member.GUID.ToString() }, installation.Tags);

            var alert = Account(f, Priya).Notifications.First(n => !n.IsRead);
            // The phone's notify command stands for tapping a push notification for this alert id;
            // it opens the alert's detail page and marks the alert read.
            await f.Phone.Run("notify " + alert.MobileNotificationID);
            Assert.Contains("(AlertDetailView)", f.Screen());
            Assert.Contains(alert.Subject, f.Screen());
            Assert.True(alert.IsRead);
        }

        [Fact]
        public async Task AboutShowsVersionOpensLinksAndKeepsTheTheme()
        {
            await using var f = await PhoneFixture.StartAsync();
            await f.SignIn("alex.morgan@example.com", "1234");
            await f.Tab("About");
            Assert.Contains("App Version\n  1.0", f.Screen());
            await f.Act("tap", "Terms And Conditions");
            Assert.Contains("[browser] https://consumer-portal.example/termsandconditions.html", f.Phone.Said);
            // Tapping Theme switches to Winners, and the choice must survive the restart below.
            await f.Act("tap", "Theme");
            Assert.Contains("Theme | Winners", f.Screen());

            f.StartPhone();
            // The last merged resource dictionary is the theme the new launch loaded.
            Assert.IsType<Themes.Winners>(f.Phone.MainThread.Invoke(() => Application.Current.Resources.MergedDictionaries.Last()));
            await f.Tab("About");
            Assert.Contains("Theme | Winners", f.Screen());
            await f.Act("tap", "Privacy Policy");
            Assert.Contains("[browser] https://consumer-portal.example/privacypolicy.html", f.Phone.Said);
            await f.Act("tap", "Theme");
            // Two more taps from Winners land on DefaultTheme.
            await f.Act("tap", "Theme");
            Assert.Contains("Theme | DefaultTheme", f.Screen());
        }
    }
}
