/*
 * Checks app rules that need no running phone: password validation, member initials, the contact
 * search, the two vCard writers and the date picker's result. The constructor resets state that
 * lives in statics, such as the Xamarin.Forms platform services, the culture service,
 * Application.Current, the app's database and its settings, because other tests in the same run
 * can leave them set. DispatchProxy classes answer every interface call with a type default, so
 * view models run without real navigation or settings. One of them also records what a view model
 * navigates back with. Each test builds its own view model and reads results through its public
 * properties and commands.
 */
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace GaltaDor.Tests
{
    /// <summary>
    /// Rules of the app (001) that its jobs rest on: PIN/password rules, the contact search, the vCard
    /// text and the date picker's result.
    /// </summary>
    public class AppRulesTests
    {
        #region Helpers

        /// <summary>
        /// Culture service that answers the invariant culture and ignores SetLocale, so
        /// culture-dependent text comes out the same on every machine.
        /// </summary>
        private class EnglishCulture : ILocalizeCulture
        {
            public CultureInfo GetCurrentCultureInfo() => CultureInfo.InvariantCulture;
            public void SetLocale(CultureInfo ci) { }
        }

        /// <summary>Settings of nobody signed in: every member answers its type's default ("" for text).</summary>
        public class NoSettings : DispatchProxy
        {
            /// <summary>
            /// Runs for every call made through the proxy. A string return gets empty text and a
            /// Task return gets an already completed task. Any other value type gets its default
            /// (false for bool, 0 for int), and void or reference returns get null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.ReturnType == typeof(string)) return string.Empty;
                if (targetMethod.ReturnType == typeof(Task)) return Task.CompletedTask;
                // Activator.CreateInstance on a value type gives its zero value; void is excluded
                // because it cannot be instantiated.
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        /// <summary>Navigation that records where the view model goes back to, and with what.</summary>
        public class RecordingNavigation : DispatchProxy
        {
            public List<object> WentBackWith { get; } = new List<object>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // GoBackAsync's first argument is what the view model hands back to the previous
                // page; the date picker test reads its DatePickerResult from this list.
                if (targetMethod.Name == nameof(INavigationService.GoBackAsync)) WentBackWith.Add(args[0]);
                if (targetMethod.ReturnType == typeof(Task)) return Task.CompletedTask;
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        /// <summary>
        /// Static, so one recorder serves every test in the class and its list outlives a single
        /// test; the date picker helper clears it before each read.
        /// </summary>
        private static readonly INavigationService Navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();

        /// <summary>
        /// DispatchProxy.Create returns an instance of the proxy class itself, so casting through
        /// object reaches the recorded list.
        /// </summary>
        private static RecordingNavigation Recorder => (RecordingNavigation)(object)Navigation;

        public AppRulesTests()
        {
            // Not a stopped phone's platform services (a phone test may have run before): the core tests' stand-in.
            Device.PlatformServices = DispatchProxy.Create<IPlatformServices, CoreTests.TestPlatformServices>();

            // Registers only when nothing is registered yet, keeping any culture service already
            // in place.
            if (DependencyService.Get<ILocalizeCulture>() == null)
            {
                DependencyService.RegisterSingleton<ILocalizeCulture>(new EnglishCulture());
            }

            // The models stamp the member's id from the settings; without the app (a phone test may have left its
            // app, settings and member's database) there is nobody.
            Application.Current = null;
            // With no database and settings that answer empty text, models that stamp the member's
            // id from settings find nobody signed in.
            App.LocalDatabase = null;
            App.SettingsService = DispatchProxy.Create<ISettingsService, NoSettings>();
        }

        /// <summary>
        /// The work phone defaults to empty, so in the search test only the contact given one can
        /// match on it.
        /// </summary>
        private static Contact NewContact(string fullName, string company, string email, string mobilePhone, string workPhone = "")
        {
            return new Contact { FullName = fullName, Company = company, Email = email, MobilePhone = mobilePhone, WorkPhone = workPhone };
        }

        /// <summary>
        /// Fills every vCard field, so the two expected texts show which fields each writer keeps
        /// and which it drops.
        /// </summary>
        private static Vcard SampleCard()
        {
            return new Vcard
            {
                FirstName = "John",
                LastName = "Doe",
                TitleDescription = "Mr",
                FormattedName = "Mr. John Doe",
                CompanyName = "Sample Ltd",
                DepartmentName = "Sales",
                JobTitle = "Developer",
                Email = "john.doe@sample.example",
                WebsiteUrl = "https://www.sample.example",
                Note = "Met at the fair",
                Phones = new List<VcardPhone> { new VcardPhone { PhoneType = "Mobile", Phone = "+10000000001" } },
                Addresses = new List<VcardAddress> { new VcardAddress { AddressType = "Work", Address = "1 Main Street", CityLocation = "Port Louis", PostalCode = "11302" } },
            };
        }

        #endregion

        [Fact]
        public void PasswordRulesAskForLengthDigitUpperAndLowerCaseAndNoSpaces()
        {
            var rules = new PasswordValidityService();
            var errors = new List<string>();

            Assert.True(rules.Validate("Abcd1", ref errors));
            Assert.Empty(errors);

            // "abc" is too short, has no digit and no upper case, and the errors come out in that
            // order. The exact match after an earlier call shows the list holds only this call's
            // errors.
            Assert.False(rules.Validate("abc", ref errors));
            Assert.Equal(new[] { "Must be atleast 5 characters long", "Must have a minimum of 1 digite", "Must have a minimum of 1 upper" }, errors);

            Assert.False(rules.Validate("AB CD12", ref errors));
            // Upper case and digits are present, so only the space and the missing lower case
            // fail.
            Assert.Equal(new[] { "Must have no spaces", "Must have a minimum of 1 lower" }, errors);

            // "Abcd1" passed above, so no special character was required until this minimum is
            // set; raising it makes the same password fail.
            rules.MinimumSpecialCharacter = 1;
            Assert.False(rules.Validate("Abcd1", ref errors));
            Assert.Equal(new[] { "Must have a minimum of 1 special" }, errors);
            Assert.True(rules.Validate("Abcd1!", ref errors));
        }

        [Fact]
        public void InitialsSkipAMissingName()
        {
            // Initials take whichever name is present; a null first or last name adds nothing
            // instead of failing.
            Assert.Equal("P", Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyMember>("{\"FirstName\":\"Priya\",\"LastName\":null}").Initials);
            Assert.Equal("R", Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyMember>("{\"FirstName\":null,\"LastName\":\"Ramsamy\"}").Initials);
        }

        [Fact]
        public void ContactSearchMatchesEmailsDigitsOrText()
        {
            var viewModel = new ContactViewModel(Navigation, null);
            viewModel.AllContacts = new List<Contact>
            {
                NewContact("Zoe Acme", "Initech", "zoe@initech.example", "57001122"),
                NewContact("Anna Berg", "Acme Ltd", "anna@acme.example", "57123456"),
                NewContact("Bob Stone", "Globex", "bob@globex.example", "59876543", "2081234"),
            };

            // Sets SearchText, runs the command the view raises on a text change, and reads the
            // names from ContactSource, the filtered list.
            List<string> Search(string text)
            {
                viewModel.SearchText = text;
                viewModel.CommandSearchTextChanged.Execute(null);
                return viewModel.ContactSource.Select(x => x.FullName).ToList();
            }

            // Text: name, company, department, job title or e-mail, any case, sorted by name.
            Assert.Equal(new[] { "Anna Berg", "Zoe Acme" }, Search("ACME"));
            // With '@': the e-mail only ("Zoe Acme" has no "acme" in hers).
            Assert.Equal(new[] { "Anna Berg" }, Search("@acme"));
            // Digits only: mobile or work phone.
            Assert.Equal(new[] { "Anna Berg", "Zoe Acme" }, Search("57"));
            // Only the third contact has a work phone, and its mobile does not contain 2081, so
            // this match comes from the work phone.
            Assert.Equal(new[] { "Bob Stone" }, Search("2081"));
            Assert.Empty(Search("999"));
            // Nothing typed: everybody.
            Assert.Equal(3, Search("").Count);
        }

        [Fact]
        public void VcardTextFollowsVersion21And40()
        {
            // Version 2.1 leaves out the title prefix, the department, the city and postal code,
            // the URL and the note, and adds VOICE to the phone type. Lines end in CRLF, with none
            // after END.
            Assert.Equal(
                "BEGIN:VCARD\r\nVERSION:2.1\r\n" +
                "N:Doe;John;\r\n" +
                "FN:Mr. John Doe\r\n" +
                "ORG:Sample Ltd\r\n" +
                "TITLE:Developer\r\n" +
                "TEL;TYPE=Mobile,VOICE:+10000000001\r\n" +
                "ADR;TYPE=Work:;;1 Main Street\r\n" +
                "EMAIL:john.doe@sample.example\r\n" +
                "END:VCARD",
                VcardHelperService_2_1.CreateVCard(SampleCard(), false));

            // Version 4.0 keeps the prefix as N's fourth part and puts the department after the
            // company in ORG. Its ADR has city and postal code and a country filled in by the
            // writer, as the card holds none. It also writes URL and NOTE lines.
            Assert.Equal(
                "BEGIN:VCARD\r\nVERSION:4.0\r\n" +
                "N:Doe;John;;Mr\r\n" +
                "FN:Mr. John Doe\r\n" +
                "ORG:Sample Ltd;Sales\r\n" +
                "TITLE:Developer\r\n" +
                "TEL;TYPE=Mobile:+10000000001\r\n" +
                "ADR;TYPE=Work:;;1 Main Street;Port Louis;;11302;Mauritius;\r\n" +
                "EMAIL:john.doe@sample.example\r\n" +
                "URL:https://www.sample.example\r\n" +
                "NOTE:Met at the fair\r\n" +
                "END:VCARD",
                VcardHelperService_4_0.CreateVCard(SampleCard(), false));
        }

        [Fact]
        public async Task DatePickerGivesTheDateWithOrWithoutYear()
        {
            var viewModel = new DatePickerViewModel(Navigation);
            // The year of SqlDateTime.MinValue is the picker's marker for "no year", so expected
            // dates use it rather than a literal.
            int noYear = System.Data.SqlTypes.SqlDateTime.MinValue.Value.Year;

            // Accept must navigate back exactly once with a DatePickerResult; clearing first lets
            // Assert.Single see only this Accept.
            DateTime? Accepted()
            {
                Recorder.WentBackWith.Clear();
                viewModel.Accept();
                return Assert.IsType<DatePickerResult>(Assert.Single(Recorder.WentBackWith)).Date;
            }

            // A full date comes back as it was given.
            await viewModel.InitializeAsync(new DateTime(1990, 5, 17));
            Assert.Equal(1990, viewModel.SelectedYear);
            Assert.Equal(new DateTime(1990, 5, 17), Accepted());

            // Clearing the year keeps day and month, with the "no year" year.
            viewModel.CommandClearYear.Execute(null);
            // 1990-05-17 with its year cleared comes back as the same day and month in the marker
            // year.
            Assert.Equal(new DateTime(noYear, 5, 17), Accepted());

            // A date given without a year opens without one.
            await viewModel.InitializeAsync(new DateTime(noYear, 12, 3));
            // Opening on a marker-year date leaves SelectedYear null, the same state the
            // clear-year command produces.
            Assert.Null(viewModel.SelectedYear);
            Assert.Equal(new DateTime(noYear, 12, 3), Accepted());

            // Nothing picked: no date.
            viewModel.Clear();
            // After Clear, Accept still goes back once, but with a null date.
            Assert.Null(Accepted());
        }
    }
}
