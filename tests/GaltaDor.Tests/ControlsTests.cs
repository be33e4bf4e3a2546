using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using JalteTo.Mobile.Controls;
using JalteTo.Mobile.Controls.Converters;
using JalteTo.Mobile.Core.Models.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace GaltaDor.Tests
{
    public class ControlsTests
    {
        public ControlsTests()
        {
            // Controls need Xamarin.Forms' platform services (not a stopped phone's); the core tests' stand-in serves.
            Device.PlatformServices = DispatchProxy.Create<IPlatformServices, CoreTests.TestPlatformServices>();
        }

        private class Item : BaseModel
        {
            public string Description { get; set; }
        }

        [Fact]
        public void ConvertersFollowTheirRules()
        {
            var culture = CultureInfo.InvariantCulture;

            Assert.False((bool)new InverseBoolConverter().Convert(true, typeof(bool), null, culture));
            Assert.True((bool)new InverseBoolConverter().Convert(false, typeof(bool), null, culture));

            Assert.True((bool)new NullToBoolConverter().Convert(new object(), typeof(bool), null, culture));
            Assert.False((bool)new NullToBoolConverter().Convert(null, typeof(bool), null, culture));

            Assert.True((bool)new StringNullOrEmptyBoolConverter().Convert("a", typeof(bool), null, culture));
            Assert.False((bool)new StringNullOrEmptyBoolConverter().Convert("", typeof(bool), null, culture));
            Assert.False((bool)new StringNullOrEmptyBoolConverter().Convert(null, typeof(bool), null, culture));

            Assert.Equal("one two three", new TextRemoveLineBreakConverter().Convert("one\r\ntwo\nthree", typeof(string), null, culture));

            var transactionDate = new DateTimeOffset(2024, 3, 5, 14, 7, 0, TimeSpan.Zero);
            var localTransactionDate = transactionDate.ToLocalTime();
            Assert.Equal(localTransactionDate.ToString("dd MMM yyyy HH:mm", culture), new DateTimeOffsetConverter().Convert(transactionDate, typeof(string), "1", culture));
            Assert.Equal(localTransactionDate.ToString("dd MMM yyyy", culture), new DateTimeOffsetConverter().Convert(transactionDate, typeof(string), null, culture));

            var now = DateTimeOffset.Now;
            Assert.Equal(now.ToString("HH:mm", culture), new NotificationDateTimeOffsetTimeConverter().Convert(now, typeof(string), null, culture));
            Assert.Equal(localTransactionDate.ToString("dd MMM yyyy", culture), new NotificationDateTimeOffsetTimeConverter().Convert(transactionDate, typeof(string), null, culture));
        }

        [Fact]
        public void CustomEntryRunsItsCommandWithTheNewText()
        {
            var texts = new List<string>();
            var entry = new CustomEntry { CommandTextChanged = new Command<string>(texts.Add) };

            entry.Text = "a";
            entry.Text = "ab";

            Assert.Equal(new[] { "a", "ab" }, texts);
        }

        [Fact]
        public void CustomPinEntryKeepsOnlyUpToFourDigits()
        {
            int completed = 0;
            var entry = new CustomPinEntry { CommandPinCompleted = new Command(() => completed++) };

            entry.Text = "12";
            entry.Text = "12a";
            Assert.Equal("12", entry.Text);

            entry.Text = "12345";
            Assert.Equal("12", entry.Text);

            entry.Text = "1234";
            Assert.Equal("1234", entry.Text);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void CustomNumericEntryKeepsOnlyNumbers()
        {
            var entry = new CustomNumericEntry { PositiveOnly = true };

            entry.Text = "12";
            entry.Text = "12x";
            Assert.Equal("12", entry.Text);

            entry.Text = "-12";
            Assert.Equal("12", entry.Text);

            entry.Text = (12.5m).ToString(CultureInfo.CurrentCulture);
            Assert.Equal((12.5m).ToString(CultureInfo.CurrentCulture), entry.Text);
        }

        [Fact]
        public void CustomAutoCompleteEntryFiltersItsItemsByTheTypedText()
        {
            var autoComplete = new CustomAutoCompleteEntry { DisplayMemberPath = nameof(Item.Description) };
            autoComplete.ItemsSource = new List<Item>
            {
                new Item { Description = "Banana" },
                new Item { Description = "Mango" },
                new Item { Description = "Cherry" }
            };
            var collectionView = ((Grid)autoComplete.Content).Children.OfType<CollectionView>().Single();

            autoComplete.SearchEntry.Text = "an";

            var shown = ((IEnumerable<BaseModel>)collectionView.ItemsSource).ToList();
            Assert.Equal(new[] { "Banana", "Mango" }, shown.Where(x => !x.IsAutoCompleteGeneratedItem).Select(x => x.PickerDisplayText));
            // Unreferenced text is allowed by default, so the typed text is offered first
            Assert.Equal("an", shown.First(x => x.IsAutoCompleteGeneratedItem).PickerDisplayText);

            autoComplete.SearchEntry.Text = "";
            Assert.Equal(3, ((IEnumerable<BaseModel>)collectionView.ItemsSource).Count());
        }
    }
}
