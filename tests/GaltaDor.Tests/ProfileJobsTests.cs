/*
 * End-to-end tests of the Profile tab. Each test starts a loyalty-mode PhoneFixture, signs in or
 * continues as a guest, and drives the phone through screen commands and dialog answers. It then
 * checks both the screen and the server's Store. Raw commands refer to controls by the numbers of
 * the last screen drawn, so RunAsync draws the screen first; Act looks the number up by text
 * itself. DialogAsync reads and dismisses the top dialog in one step, and OTP codes are taken from
 * the store's outbox. Several flows check that an abandoned or refused change leaves the stored
 * member as it was.
 */
extern alias api;

#region using

using System.IO;
using System.Linq;
using System.Threading.Tasks;
using api::GaltaDor.Api;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Services;
using Xunit;

#endregion

namespace GaltaDor.Tests
{
    /// <summary>
    /// The Profile tab's jobs on the phone against the servers: view and edit the profile, change the PIN,
    /// change or recover the password, ask for the account's removal; guests get "Create My Account".
    /// </summary>
    public class ProfileJobsTests
    {
        #region Helpers

        /// <summary>
        /// The seeded member's sign-in e-mail, used as ProfileOfAsync's default and to find the
        /// account in the store.
        /// </summary>
        private const string Priya = "priya.ramsamy@example.com";

        /// <summary>Signs in on the loyalty phone and opens the Profile tab.</summary>
        private static async Task<PhoneFixture> ProfileOfAsync(string email = Priya, string pin = "2468")
        {
            // Loyalty mode is needed for the Profile tab these tests open.
            var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn(email, pin);
            await f.Tab("Profile");
            return f;
        }

        /// <summary>Runs a command on the screen as it is now (numbers refer to the last screen drawn).</summary>
        private static Task RunAsync(PhoneFixture f, string command)
        {
            // Drawing the screen renumbers its controls. Without this step, a command like "type 2
            // …" could refer to a control of the previous screen.
            f.Screen();
            return f.Phone.Run(command);
        }

        /// <summary>
        /// Single fails the test unless exactly one account has the e-mail. The returned Member is
        /// the store's object, so later reads show the server's updates.
        /// </summary>
        private static Member MemberOf(PhoneFixture f, string email) => f.Store.Accounts.Single(a => a.Member.Email == email).Member;

        /// <summary>The message of the dialog on top, which is then answered.</summary>
        private static async Task<string> DialogAsync(PhoneFixture f)
        {
            // The last dialog is the one on top. It is dismissed with OK before its message is
            // returned, so the next step starts with no dialog open.
            var dialog = f.Phone.Dialogs.LastOrDefault();
            Assert.True(dialog != null, "no dialog on:\n" + f.Screen());
            await f.Phone.Answer("OK");
            return dialog.Message;
        }

        /// <summary>Types the last OTP mailed to the address into the OTP page (it verifies by itself).</summary>
        private static async Task EnterOtpAsync(PhoneFixture f, string email)
        {
            Assert.Contains("(OTPView)", f.Screen());
            // The code is the trimmed body of the newest message to that address. Its first four
            // characters go one each into fields 2 to 5, and the page verifies once all four are
            // in.
            var code = f.Store.Outbox.Last(m => m.To == email).Body.Trim();
            for (int i = 0; i < 4; i++)
                await RunAsync(f, $"type {i + 2} {code[i]}");
        }

        #endregion

        #region Profile

        [Fact]
        public async Task ProfileLoadsAndItsCellsSaveOnTheServer()
        {
            await using var f = await ProfileOfAsync();
            Assert.Contains("Email | " + Priya, f.Screen());
            Assert.Contains("Date Of Birth | 12 Mar 1990", f.Screen());

            await f.Act("tap", "First Name");
            // An empty first name is refused with a dialog.
            await f.Phone.Answer("");
            Assert.Equal("First Name is required", await DialogAsync(f));
            // Each of these cells opens a text prompt, and the answer is saved to the server at
            // once, as the store check below shows.
            foreach (var (cell, value) in new[] { ("First Name", "Priyanka"), ("Last Name", "Ram"), ("Mobile", "+230 5999 0000"), ("Address", "9 Rue Royale") })
            {
                await f.Act("tap", cell);
                await f.Phone.Answer(value);
            }
            await f.Act("tap", "Date Of Birth");
            // Only the month and year are changed, so the day stays 12: the picked date becomes 12
            // June 1991.
            await f.Act("pick", "(Month)", "June");
            await f.Act("pick", "(Year)", "1991");
            await f.Act("tap", "Accept");
            await f.Act("tap", "Country");
            await f.Act("tap", "France");
            await f.Act("tap", "City");
            // The city is typed as a search keyword and submitted rather than picked from a list,
            // so it is saved as text with no city id.
            await f.Act("type", "Search Keyword", "Nice");
            await f.Act("enter", "Search Keyword");

            var m = MemberOf(f, Priya);
            Assert.Equal(("Priyanka", "Ram", "+230 5999 0000", "9 Rue Royale"), (m.FirstName, m.LastName, m.Mobile, m.Address));
            Assert.Equal(new System.DateTime(1991, 6, 12), m.DateOfBirth);
            Assert.Equal(("France", "Nice", (int?)null), (m.CountryDescription, m.CityLocation, m.CityLocationID));
            Assert.Contains("City | Nice", f.Screen());
        }

        [Fact]
        public async Task ProfileTheServerDoesNotSendStillOpensItsCells()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn(Priya, "2468");
            // Every token is revoked before the tab opens, so the server refuses the phone's
            // requests and no profile arrives. The Date Of Birth cell must still open its picker.
            lock (f.Store.Gate) foreach (var token in f.Store.Tokens.Values) token.Revoked = true;
            await f.Tab("Profile");
            await f.Act("tap", "Date Of Birth");
            Assert.Contains("(DatePickerView)", f.Screen());
        }

        [Fact]
        public async Task EmailChangeGoesThroughOtpAndDuplicatesAreRefused()
        {
            await using var f = await ProfileOfAsync();
            // Leaving the OTP page keeps the e-mail, and the next change is verified again.
            await f.Act("tap", "Email");
            await f.Phone.Answer("priya.x@example.com");
            await f.Act("tap", "(button)");
            // Leaving the OTP page keeps the old address on screen.
            Assert.Contains("Email | " + Priya, f.Screen());
            await f.Act("tap", "Email");
            await f.Phone.Answer("priya.r@example.com");
            // A new e-mail is not saved on the server until its OTP is entered.
            Assert.Equal(Priya, MemberOf(f, Priya).Email);
            await EnterOtpAsync(f, "priya.r@example.com");
            Assert.Contains("Email | priya.r@example.com", f.Screen());
            Assert.Equal("priya.r@example.com", f.Store.Accounts.Single(a => a.Member.FirstName == "Priya").Member.Email);

            await f.Act("tap", "Mobile");
            await f.Phone.Answer("+230 5251 0001");
            // A mobile number that is already in use is refused at once, with no OTP.
            Assert.Equal("The mobile number +230 5251 0001 is already registered", await DialogAsync(f));
            await f.Act("tap", "Email");
            await f.Phone.Answer("alex.morgan@example.com");
            await EnterOtpAsync(f, "alex.morgan@example.com");
            // An e-mail that is already in use is refused only after its OTP has been entered.
            Assert.Equal("The email address alex.morgan@example.com is already registered.", await DialogAsync(f));
            // Neither refused value replaces what the profile shows.
            Assert.Contains("Mobile | +230 5252 0002", f.Screen());
            Assert.Contains("Email | priya.r@example.com", f.Screen());
        }

        [Fact]
        public async Task NotificationsSwitchSavesAndRemovesOrRegistersTheDevice()
        {
            await using var f = await ProfileOfAsync();
            var member = MemberOf(f, Priya);
            // Signing in registered exactly one device installation.
            Assert.Single(f.Store.Installations);

            await f.Act("tap", "Receive Mobile Notifications");
            Assert.Contains("Receive Mobile Notifications | No", f.Screen());
            Assert.False(member.ReceivePushNotification);
            // Switching notifications off saves the flag and removes the installation.
            Assert.Empty(f.Store.Installations);

            await f.Act("tap", "Receive Mobile Notifications");
            Assert.True(member.ReceivePushNotification);
            // Switching notifications back on registers a new installation tagged with the
            // member's GUID.
            Assert.Contains(member.GUID.ToString(), f.Store.Installations.Values.Single().Tags);
        }

        [Fact]
        public async Task PictureSheetTakesPicksAndRemovesWithoutUploading()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn(Priya, "2468");
            var member = MemberOf(f, Priya);
            // Set on the server's member before the tab opens, so the profile loads with a picture
            // URL that the Remove action can clear.
            member.ImageURL = f.ApiUrl + "media/priya.png";
            await f.Tab("Profile");
            var photo = Path.Combine(f.DataDirectory, "me.jpg");
            // A small file written to the data folder, to answer the camera prompt with.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            await f.Act("tap", "Profile Picture");
            // Empty and Cancel buttons are filtered out; the three picture actions are expected in
            // this order.
            Assert.Equal(new[] { "Take A Picture", "Picture Gallery", "Remove Picture" }, f.Phone.Dialogs.Single().Buttons.Where(b => b != "" && b != "Cancel"));
            await f.Phone.Answer("Take A Picture");
            // The camera prompt is answered with the file's path.
            await f.Phone.Answer(photo);
            await f.Act("tap", "Profile Picture");
            await f.Phone.Answer("Picture Gallery");
            // Going back closes the gallery without picking anything.
            await f.Phone.Run("back");
            await f.Act("tap", "Profile Picture");
            await f.Phone.Answer("Remove Picture");
            Assert.Empty(f.Phone.Dialogs);
            // None of the three actions has changed the server yet; the URL is unchanged.
            Assert.Equal(f.ApiUrl + "media/priya.png", member.ImageURL);

            // The removal goes to the server with the next save.
            await f.Act("tap", "Address");
            await f.Phone.Answer("9 Rue Royale");
            // Saving another cell sends the removal too, so the stored URL becomes empty.
            Assert.Equal("", member.ImageURL);
        }

        [Fact]
        public async Task GuestSeesCreateMyAccountAndSignOut()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.Act("tap", "Continue As Guest");
            await f.Tab("Profile");
            Assert.Contains("Hello, Guest Account", f.Screen());
            // A guest's profile shows none of the member cells.
            Assert.DoesNotContain("First Name", f.Screen());
            await f.Act("tap", "Create My Account");
            Assert.Contains("(SignUpView)", f.Screen());

            // After backing out of sign-up, the test continues as a guest again to reach Sign Out
            // from the guest profile.
            await f.Phone.Run("back");
            await f.Act("tap", "Continue As Guest");
            await f.Tab("Profile");
            await f.Act("tap", "Sign Out");
            // Sign Out asks for confirmation first; OK leads to the login page.
            await f.Phone.Answer("OK");
            Assert.Contains("(LoginView)", f.Screen());
        }

        #endregion

        #region PIN

        [Fact]
        public async Task ChangedPinSignsIn()
        {
            await using var f = await ProfileOfAsync();
            await f.Act("tap", "PIN");
            // Fields 1 to 3 are the current PIN, the new PIN and its confirmation.
            await RunAsync(f, "type 1 2468");
            await RunAsync(f, "type 2 1357");
            await RunAsync(f, "type 3 1357");
            await f.Act("tap", "Accept");
            Assert.Equal("Your PIN has been changed, Please login using your new PIN.", await DialogAsync(f));
            // After the change the app stays on the profile and does not sign out by itself.
            Assert.Contains("(ProfileView)", f.Screen());

            await f.Act("tap", "Sign Out");
            await f.Phone.Answer("OK");
            await f.SignIn(Priya, "1357");
            // The new PIN signs in, and the Home tab opens.
            Assert.Contains("*Home*", f.Screen());
        }

        [Fact]
        public async Task ChangePinSaysWhatIsWrong()
        {
            await using var f = await ProfileOfAsync();
            await f.Act("tap", "PIN");
            // Fills all three fields and taps Accept on every call, so each attempt starts from
            // its own values. It returns the message of the dialog that is then dismissed.
            async Task<string> SaveAsync(string current, string pin, string confirm)
            {
                await RunAsync(f, "type 1 " + current);
                await RunAsync(f, "type 2 " + pin);
                await RunAsync(f, "type 3 " + confirm);
                await f.Act("tap", "Accept");
                return await DialogAsync(f);
            }

            // Each case breaks one rule and expects that rule's message. The current-PIN check on
            // the server comes last, after every local check has passed.
            Assert.Equal("Current PIN is required", await SaveAsync("", "1357", "1357"));
            Assert.Equal("PIN is a number and must be minimum of 6 digits.", await SaveAsync("2468", "135", "135"));
            Assert.Equal("New PIN and confirmed PIN does not match.", await SaveAsync("2468", "1357", "1358"));
            Assert.Equal("Your current PIN is invalid, please try again", await SaveAsync("9999", "1357", "1357"));
            // After each refusal the page stays open, so the next attempt can be typed on it.
            Assert.Contains("(ChangePinView)", f.Screen());
        }

        #endregion

        #region Password

        [Fact]
        public async Task PasswordChangesFromTheProfileCell()
        {
            await using var f = await ProfileOfAsync();
            await f.Act("tap", "Password");
            await RunAsync(f, "type 1 2468");
            await RunAsync(f, "type 2 Abc12");
            await RunAsync(f, "type 3 Abc12");
            await f.Act("tap", "Accept");
            Assert.Equal("Your password has been changed. Please login to continue.", await DialogAsync(f));
            Assert.Contains("(ProfileView)", f.Screen());
            // The stored hash must equal the keyed hash of the new password made by the app's
            // Encryption helper with the password key.
            Assert.Equal(JalteTo.Mobile.Core.Helpers.Encryption.GenerateHash("Abc12", Definitions.PasswordKey), f.Store.Accounts.Single(a => a.Member.Email == Priya).PinHash);
        }

        [Fact]
        public async Task ChangePasswordSaysWhatIsWrong()
        {
            await using var f = await ProfileOfAsync();
            await f.Act("tap", "Password");
            async Task<string> SaveAsync(string current, string password, string confirm)
            {
                await RunAsync(f, "type 1 " + current);
                await RunAsync(f, "type 2 " + password);
                await RunAsync(f, "type 3 " + confirm);
                await f.Act("tap", "Accept");
                return await DialogAsync(f);
            }

            Assert.Equal("Current Password is required", await SaveAsync("", "Abc12", "Abc12"));
            Assert.Equal("New Password is required", await SaveAsync("2468", "", "Abc12"));
            Assert.Equal("Confirm Password is required", await SaveAsync("2468", "Abc12", ""));
            // The required checks come before the match check, and the match check comes before
            // the length check.
            Assert.Equal("Your confirm password does not matched with new password!", await SaveAsync("2468", "Abc12", "Abc13"));
            // Only the start is compared, so any text after the length rule's first sentence does
            // not matter.
            Assert.StartsWith("Must be atleast 5 characters long", await SaveAsync("2468", "abc", "abc"));
            Assert.Equal("Your current password is invalid, please try again", await SaveAsync("9999", "Abc12", "Abc12"));
            Assert.Contains("(ChangePasswordView)", f.Screen());
        }

        [Fact]
        public async Task PasswordIsRecoveredThroughEmailAndOtp()
        {
            await using var f = await ProfileOfAsync();
            // Recovery mode is the page's parameter true; ProfileViewModel.CommandChangePassword passes false.
            await f.Phone.MainThread.Invoke(() => ViewModelLocator.Resolve<INavigationService>().NavigateToModalAsync<ChangePasswordViewModel>(true));
            await f.Phone.WaitIdleAsync();
            Assert.Contains("Forgot Password?", f.Screen());
            Assert.DoesNotContain("Current Password", f.Screen());

            // Clearing the e-mail field makes Accept fail with the required message.
            await f.Act("type", "Email", "");
            await f.Act("tap", "Accept");
            Assert.Equal("Email is required", await DialogAsync(f));
            await f.Act("type", "Email", "lina.chen@example.com");
            // In recovery mode, the new password and its confirmation are fields 3 and 4.
            await RunAsync(f, "type 3 Xyz98");
            await RunAsync(f, "type 4 Xyz98");
            await f.Act("tap", "Accept");
            // Recovery is for the typed address, here a different member from the signed-in one,
            // and the OTP is mailed to that address.
            await EnterOtpAsync(f, "lina.chen@example.com");

            Assert.Equal("Your password has been changed, Please login using your new password.", await DialogAsync(f));
            Assert.Contains("(LoginView)", f.Screen());
            // After the OTP, the server stores the new password's hash for that member and the app
            // returns to the login page.
            Assert.Equal(JalteTo.Mobile.Core.Helpers.Encryption.GenerateHash("Xyz98", Definitions.PasswordKey), f.Store.Accounts.Single(a => a.Member.Email == "lina.chen@example.com").PinHash);
        }

        #endregion

        #region Account removal

        [Fact]
        public async Task AccountRemovalRequestNeedsAReasonAndIsStored()
        {
            await using var f = await ProfileOfAsync();
            await f.Act("tap", "Account Removal Request");
            // The page shows the reason list the server provides.
            Assert.Contains("I have privacy concerns", f.Screen());

            await f.Act("tap", "Submit");
            // Without a reason, nothing is sent to the server.
            Assert.Equal("Reason is required", await DialogAsync(f));
            Assert.Empty(f.Store.RemovalRequests);

            await f.Act("pick", "picker", "I have privacy concerns");
            await f.Act("type", "(multi-line)", "Please delete my data");
            await f.Act("tap", "Submit");
            Assert.StartsWith("Your account removal for request has been processed", await DialogAsync(f));
            Assert.Contains("(ProfileView)", f.Screen());
            var request = f.Store.RemovalRequests.Single();
            // The stored request links the member's id, the typed text and the id of the picked
            // reason.
            Assert.Equal((MemberOf(f, Priya).LoyaltyMemberID, "Please delete my data"), (request.LoyaltyMemberID, request.Content));
            Assert.Equal("I have privacy concerns", f.Store.Reasons.Single(r => r.ReasonID == request.ReasonID).Description);
        }

        #endregion
    }
}
