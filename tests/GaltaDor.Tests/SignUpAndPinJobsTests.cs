extern alias api;

#region using

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaltaDor.Host;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Helpers;
using Xamarin.Forms;
using Xunit;

#endregion

namespace GaltaDor.Tests
{
    /// <summary>Sign up, OTP verification, set initial PIN and forgot PIN, through the app on the phone stand-in.</summary>
    public class SignUpAndPinJobsTests
    {
        #region Helpers

        /// <summary>A numbered command on the screen as the user sees it now (the phone numbers the last screen drawn).</summary>
        private static Task Do(PhoneFixture f, string command)
        {
            // Drawing the screen first is needed: the phone numbers commands by the last screen
            // drawn, so without it "type 2" could reach a field of an earlier page.
            f.Screen();
            return f.Phone.Run(command);
        }

        /// <summary>Asserts the top dialog's message and answers it.</summary>
        private static async Task Dialog(PhoneFixture f, string message, string answer = "OK")
        {
            // The failure message carries the current screen, so a missing dialog shows where the
            // app actually is.
            Assert.True(f.Phone.Dialogs.Count > 0, $"no dialog for '{message}':\n{f.Screen()}");
            // Dialogs[^1] is the most recent, topmost dialog, and its message must match exactly.
            Assert.Equal(message, f.Phone.Dialogs[^1].Message);
            await f.Phone.Answer(answer);
        }

        private static string LastMail(PhoneFixture f, string to, string subject)
        {
            // Last picks the newest matching mail and throws when there is none, so a test that
            // expects a mail fails if none was sent.
            lock (f.Store.Gate)
                return f.Store.Outbox.Last(m => m.To == to && m.Subject == subject).Body;
        }

        /// <summary>
        /// Takes the four characters after the first "PIN is " in the body, so "Your temporary PIN
        /// is 4821." gives "4821"; a body without that text throws on the index.
        /// </summary>
        private static string TemporaryPin(PhoneFixture f, string to) =>
            LastMail(f, to, "Your temporary PIN").Split("PIN is ")[1].Substring(0, 4);

        private static int SignInStatus(PhoneFixture f, string email, string pin)
        {
            // Asks the store directly whether the PIN would sign in, hashing it with
            // Encryption.GenerateHash and Definitions.PasswordKey before CheckSignIn; the tests
            // treat status 200 as accepted.
            lock (f.Store.Gate)
                return f.Store.CheckSignIn(email, Encryption.GenerateHash(pin, Definitions.PasswordKey)).Status;
        }

        /// <summary>On the OTP page: types the four digits (the last one submits).</summary>
        private static async Task TypeOtp(PhoneFixture f, string code)
        {
            // The four OTP boxes are fields 2 to 5 of the numbered screen: the code "5071" becomes
            // type 2 5, type 3 0, type 4 7 and type 5 1, and typing in the last box submits.
            for (int i = 0; i < 4; i++)
                await Do(f, $"type {i + 2} {code[i]}");
        }

        /// <summary>
        /// The whole body of the OTP mail is used as the code.
        /// </summary>
        private static string MailedOtp(PhoneFixture f, string to) => LastMail(f, to, "Your OTP");

        /// <summary>From the login page: forgot PIN for the e-mail, new PIN typed twice, Accept (opens the OTP page).</summary>
        private static async Task ForgotPinToOtp(PhoneFixture f, string email, string pin)
        {
            // The e-mail typed on the login page carries over, since Next on the forgot-PIN page
            // is tapped without typing it again.
            await f.Act("type", "Email or Mobile", email);
            await f.Act("tap", "Forgot Pin?");
            await f.Act("tap", "Next");
            // Fields 2 and 3 are the new PIN and its confirmation, and both get the same value.
            await Do(f, "type 2 " + pin);
            await Do(f, "type 3 " + pin);
            await f.Act("tap", "Accept");
            Assert.Contains("(OTPView)", f.Screen());
        }

        /// <summary>Sign-up step 0 filled and Next.</summary>
        private static async Task SignUpIdentification(PhoneFixture f, string email, string mobile)
        {
            // Fields 1 to 4 of the first step are e-mail, first name, last name and mobile.
            await Do(f, "type 1 " + email);
            await Do(f, "type 2 Nadia");
            await Do(f, "type 3 Goolam");
            await Do(f, "type 4 " + mobile);
            await f.Act("tap", "[ Next ]");
        }

        /// <summary>Sign-up step 1: date of birth through the date picker page, country picker, city popup.</summary>
        private static async Task SignUpProfile(PhoneFixture f)
        {
            await f.Act("tap", "Date Of Birth");
            await f.Act("pick", "(Month)", "March");
            await f.Act("pick", "(Day)", "15");
            await f.Act("pick", "(Year)", "1990");
            await f.Act("tap", "Accept");
            await f.Act("pick", "picker", "Mauritius");
            await f.Act("tap", "City");
            await f.Act("type", "Search Keyword", "Port");
            await f.Act("tap", "Port Louis");
            // The picked date and city must show on the form before moving on.
            Assert.Contains("| 15 Mar 1990", f.Screen());
            Assert.Contains("| Port Louis", f.Screen());
            await f.Act("tap", "[ Next ]");
        }

        #endregion

        [Fact]
        public async Task SignUpCreatesAccountAndReturnsToLogin()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.Act("tap", "Sign Up Now");
            await SignUpIdentification(f, "nadia.goolam@example.com", "+230 5999 1234");
            await SignUpProfile(f);

            // NIC photo from the phone's picture input, removed and taken again.
            var png = Path.Combine(f.DataDirectory, "nic.png");
            // Writes the image file that the picture question below is answered with.
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            await f.Act("type", "____", "NIC-1990-0315");
            await f.Act("tap", "Take A Picture");
            // Take A Picture raises a Question dialog; answering with a file path supplies that
            // file as the picture.
            Assert.Equal("Question", f.Phone.Dialogs[^1].Kind);
            await f.Phone.Answer(png);
            await f.Act("tap", "Remove Picture");
            await f.Act("tap", "Take A Picture");
            await f.Phone.Answer(png);
            Assert.Contains("image: (picture)", f.Screen());

            // Terms and privacy links; Sign Up waits for the agreement.
            await f.Act("tap", "Terms And Conditions");
            await f.Act("tap", "Privacy Policy");
            Assert.Contains("[browser] https://loyalty-portal.example/termsandconditions.html", f.Phone.Said);
            Assert.Contains("[browser] https://loyalty-portal.example/privacypolicy.html", f.Phone.Said);
            // Sign Up stays disabled until the agreement is ticked.
            Assert.Contains("[ Sign Up ] (disabled)", f.Screen());
            await f.Act("tap", "I have read and agree");
            await f.Act("tap", "[ Sign Up ]");

            await Dialog(f, "Account Created");
            Assert.Contains("(LoginView)", f.Screen());
            lock (f.Store.Gate)
            {
                var m = f.Store.FindByEmail("nadia.goolam@example.com").Member;
                // The stored member must hold what the two steps typed and picked.
                Assert.Equal(("Nadia", "Goolam", "NIC-1990-0315", "Port Louis"), (m.FirstName, m.LastName, m.NationalIDNumber, m.CityLocation));
                // Only the date part is compared; a null date of birth gives null and fails.
                Assert.Equal(new DateTime(1990, 3, 15), m.DateOfBirth?.Date);
            }
            // Creating the account mails a temporary PIN to the new address.
            Assert.Contains("Your temporary PIN is", LastMail(f, "nadia.goolam@example.com", "Your temporary PIN"));
        }

        [Fact]
        public async Task SignUpValidatesEachStepAndShowsDuplicatePopups()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.Act("tap", "Sign Up Now");
            // Each Next stops at the first invalid field, in this order: e-mail missing, e-mail
            // malformed, first name, last name, mobile.
            await f.Act("tap", "[ Next ]");
            await Dialog(f, "Email is required");
            await Do(f, "type 1 priya.ramsamy");
            await f.Act("tap", "[ Next ]");
            await Dialog(f, "priya.ramsamy is invalid email");
            await Do(f, "type 1 priya.ramsamy@example.com");
            await f.Act("tap", "[ Next ]");
            await Dialog(f, "First Name is required");
            await Do(f, "type 2 Priya");
            await f.Act("tap", "[ Next ]");
            await Dialog(f, "Last Name is required");
            await Do(f, "type 3 Ramsamy");
            await f.Act("tap", "[ Next ]");
            await Dialog(f, "Mobile is required");
            await Do(f, "type 4 +230 5999 4321");
            await f.Act("tap", "[ Next ]");

            // On the second step the date of birth is checked first.
            await f.Act("tap", "[ Next ]");
            await Dialog(f, "Date Of Birth is required");
            // The back icon returns to the first step with the typed e-mail kept.
            await f.Act("tap", "(icon F004D)");
            Assert.Contains("priya.ramsamy@example.com", f.Screen());
            await f.Act("tap", "[ Next ]");
            await f.Act("tap", "City");
            // Opening the city search without a country gives a toast rather than a dialog.
            Assert.Contains("Country is required", f.Phone.Toasts);
            await SignUpProfile(f);

            // A used e-mail: the popup with its call and mail buttons.
            await f.Act("tap", "I have read and agree");
            await f.Act("tap", "[ Sign Up ]");
            // The e-mail is already used by an existing account, and the refusal shows as a popup
            // whose first two buttons dial and start an e-mail.
            Assert.Contains("Failed to register, Email already exists.", f.Screen());
            await Do(f, "tap 1");
            await Do(f, "tap 2");
            Assert.Contains("[dialer] +15550100000", f.Phone.Said);
            Assert.Contains(f.Phone.Said, s => s.StartsWith("[e-mail] to: support@loyalty-portal.example"));
            await f.Act("tap", "Close");

            // A used mobile, after going back to the first step.
            await f.Act("tap", "(icon F004D)");
            await f.Act("tap", "(icon F004D)");
            await Do(f, "type 1 priya.other@example.com");
            await Do(f, "type 4 +230 5252 0002");
            await f.Act("tap", "[ Next ]");
            await f.Act("tap", "[ Next ]");
            await f.Act("tap", "[ Sign Up ]");
            // This mobile number is already used by an existing account.
            Assert.Contains("Failed to register, Mobile phone number already exists.", f.Screen());
            // Neither refusal may create an account.
            lock (f.Store.Gate)
                Assert.Null(f.Store.FindByEmail("priya.other@example.com"));
        }

        [Fact]
        public async Task ForgotPinSetsNewPinAfterMailedOtp()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await ForgotPinToOtp(f, "priya.ramsamy@example.com", "8642");
            Assert.Contains("priya.ramsamy@example.com", f.Screen());

            // The right code completes the reset, and the new PIN then signs in.
            await TypeOtp(f, MailedOtp(f, "priya.ramsamy@example.com"));
            await Dialog(f, "Your PIN has been changed, Please login using your new PIN.");
            Assert.Contains("(LoginView)", f.Screen());
            await f.SignIn("priya.ramsamy@example.com", "8642");
            Assert.Contains("*Home*", f.Screen());
        }

        [Fact]
        public async Task OtpRejectsWrongAndExpiredCodesAndBackReturnsUnsuccessful()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await ForgotPinToOtp(f, "priya.ramsamy@example.com", "8642");
            var code = MailedOtp(f, "priya.ramsamy@example.com");
            // Picks a code that is sure to differ from the mailed one.
            await TypeOtp(f, code == "1234" ? "4321" : "1234");
            await Dialog(f, "Invalid OTP! Please try again.");

            // Moves the creation time of every stored OTP ten minutes back, so the same correct
            // code now counts as expired.
            lock (f.Store.Gate)
                foreach (var token in f.Store.Tokens.Values)
                    token.Otps = token.Otps.Select(o => (o.Code, o.Email, o.Created.AddMinutes(-10))).ToList();
            await TypeOtp(f, code);
            await Dialog(f, "Temporary PIN has expired. Please request a new PIN.");

            // The first button leads back to the forgot-PIN page.
            await Do(f, "tap 1");
            Assert.Contains("(ForgotPinView)", f.Screen());
            // The visible page's view model is read on the main thread, and its OTP result records
            // the failure.
            var result = f.Phone.MainThread.Invoke(() => ((ForgotPinViewModel)PhoneHost.VisiblePage(Application.Current.MainPage).BindingContext).OTPResult);
            Assert.False(result.IsSuccessful);
            // The old PIN still signs in, so the failed OTP changed nothing.
            Assert.Equal(200, SignInStatus(f, "priya.ramsamy@example.com", "2468"));
        }

        [Fact]
        public async Task ForgotPinValidatesEmailAndPins()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.Act("tap", "Forgot Pin?");
            await f.Act("tap", "Next");
            await Dialog(f, "Email is required");
            // Unknown and in-review accounts are refused at Next, before any PIN field is shown.
            await Do(f, "type 1 nobody@example.com");
            await f.Act("tap", "Next");
            await Dialog(f, "User not found!");
            await Do(f, "type 1 sofia.nair@example.com");
            await f.Act("tap", "Next");
            await Dialog(f, "Registration in Review.");

            // A valid account reaches the PIN fields, where an empty new PIN, an empty
            // confirmation and then a mismatch are refused in turn.
            await Do(f, "type 1 priya.ramsamy@example.com");
            await f.Act("tap", "Next");
            await f.Act("tap", "Accept");
            await Dialog(f, "New Password is required");
            await Do(f, "type 2 8642");
            await f.Act("tap", "Accept");
            await Dialog(f, "Confirm Password is required");
            await Do(f, "type 3 8643");
            await f.Act("tap", "Accept");
            await Dialog(f, "Your confirm password does not matched with new password!");
            // None of these refusals sent the account any mail, the OTP included.
            lock (f.Store.Gate)
                Assert.DoesNotContain(f.Store.Outbox, m => m.To == "priya.ramsamy@example.com");
        }

        [Fact]
        public async Task ForgotPinMailsTemporaryPinAndSetInitialPinReplacesIt()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.Act("type", "Email or Mobile", "kevin.appadoo@example.com");
            await f.Act("tap", "Forgot Pin?");
            await f.Act("tap", "Next");
            // For this account, Next mails a temporary PIN and returns to login instead of asking
            // for a new PIN.
            await Dialog(f, "PIN successfully sent to kevin.appadoo@example.com via email.");
            Assert.Contains("(LoginView)", f.Screen());

            // Signing in with the mailed temporary PIN leads to the set-initial-PIN page.
            await f.SignIn("kevin.appadoo@example.com", TemporaryPin(f, "kevin.appadoo@example.com"));
            Assert.Contains("(SetInitialPinView)", f.Screen());
            await Do(f, "type 1 9753");
            await Do(f, "type 2 9753");
            await f.Act("tap", "Save");
            Assert.Contains("*Home*", f.Screen());
            // The new PIN signs in, and the store no longer asks this member for a PIN change.
            Assert.Equal(200, SignInStatus(f, "kevin.appadoo@example.com", "9753"));
            lock (f.Store.Gate)
                Assert.False(f.Store.FindByEmail("kevin.appadoo@example.com").Member.ChangePINRequired);
        }

        [Fact]
        public async Task SetInitialPinChecksLengthAndConfirmationAndCancelSignsOut()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn("lina.chen@example.com", "5678");
            // A three-digit PIN is refused on length, while the four-digit ones below get through
            // to the match check.
            await Do(f, "type 1 123");
            await f.Act("tap", "Save");
            await Dialog(f, "PIN is a number and must be minimum of 6 digits.");
            await Do(f, "type 1 1357");
            await Do(f, "type 2 1358");
            await f.Act("tap", "Save");
            await Dialog(f, "New PIN and confirmed PIN does not match.");

            // Cancel signs out and leaves the old PIN in place.
            await f.Act("tap", "Cancel");
            Assert.Contains("(LoginView)", f.Screen());
            Assert.False(App.SettingsService.IsLoggedIn);
            Assert.Equal(200, SignInStatus(f, "lina.chen@example.com", "5678"));
        }
    }
}
