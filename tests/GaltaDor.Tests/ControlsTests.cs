/*
 * Checks the shared UI controls and value converters without a phone. The constructor installs the
 * core tests' platform services so that Xamarin.Forms controls can be built. The drawer test also
 * swaps in an Android platform and a ticker with animations disabled. Each test sets properties or
 * sends gestures directly, then reads back the control's text, items or backdrop state. Commands
 * given to the controls record what they raise.
 */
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

        /// <summary>
        /// Minimal model. DisplayMemberPath names Description, so the auto-complete takes each
        /// item's text from that property.
        /// </summary>
        private class Item : BaseModel
        {
            public string Description { get; set; }
        }

        /// <summary>The phone's platform, for controls that lay out per platform.</summary>
        public class AndroidPlatformServices : CoreTests.TestPlatformServices
        {
            /// <summary>
            /// Only RuntimePlatform is answered as Android; every other call goes to the base
            /// class.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
                => targetMethod.Name == "get_RuntimePlatform" ? Device.Android : base.Invoke(targetMethod, args);
        }

        /// <summary>Animations off, as on the phone: each one finishes at once.</summary>
        private class AnimationsOffTicker : Ticker
        {
            /// <summary>
            /// With system animations reported off and timer methods that do nothing, animations
            /// are not ticked frame by frame and end at once.
            /// </summary>
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        [Fact]
        public void ConvertersFollowTheirRules()
        {
            var culture = CultureInfo.InvariantCulture;

            Assert.False((bool)new InverseBoolConverter().Convert(true, typeof(bool), null, culture));
            Assert.True((bool)new InverseBoolConverter().Convert(false, typeof(bool), null, culture));

            // Any non-null value gives true, null gives false.
            Assert.True((bool)new NullToBoolConverter().Convert(new object(), typeof(bool), null, culture));
            Assert.False((bool)new NullToBoolConverter().Convert(null, typeof(bool), null, culture));

            // Both empty and null text give false.
            Assert.True((bool)new StringNullOrEmptyBoolConverter().Convert("a", typeof(bool), null, culture));
            Assert.False((bool)new StringNullOrEmptyBoolConverter().Convert("", typeof(bool), null, culture));
            Assert.False((bool)new StringNullOrEmptyBoolConverter().Convert(null, typeof(bool), null, culture));

            // Each line break, CRLF or LF, becomes a single space.
            Assert.Equal("one two three", new TextRemoveLineBreakConverter().Convert("one\r\ntwo\nthree", typeof(string), null, culture));

            // The converter shows local time, so the expected text is built from the same value
            // passed through ToLocalTime. Parameter "1" adds hours and minutes, and null gives the
            // date only.
            var transactionDate = new DateTimeOffset(2024, 3, 5, 14, 7, 0, TimeSpan.Zero);
            var localTransactionDate = transactionDate.ToLocalTime();
            Assert.Equal(localTransactionDate.ToString("dd MMM yyyy HH:mm", culture), new DateTimeOffsetConverter().Convert(transactionDate, typeof(string), "1", culture));
            Assert.Equal(localTransactionDate.ToString("dd MMM yyyy", culture), new DateTimeOffsetConverter().Convert(transactionDate, typeof(string), null, culture));

            // A time from today shows as hours and minutes only; an older one shows its date.
            var now = DateTimeOffset.Now;
            Assert.Equal(now.ToString("HH:mm", culture), new NotificationDateTimeOffsetTimeConverter().Convert(now, typeof(string), null, culture));
            Assert.Equal(localTransactionDate.ToString("dd MMM yyyy", culture), new NotificationDateTimeOffsetTimeConverter().Convert(transactionDate, typeof(string), null, culture));
        }

        [Fact]
        public void CustomEntryRunsItsCommandWithTheNewText()
        {
            var texts = new List<string>();
            // CommandTextChanged runs on each Text change, with the new text as its parameter.
            var entry = new CustomEntry { CommandTextChanged = new Command<string>(texts.Add) };

            entry.Text = "a";
            entry.Text = "ab";

            Assert.Equal(new[] { "a", "ab" }, texts);
        }

        [Fact]
        public void CustomPinEntryKeepsOnlyUpToFourDigits()
        {
            int completed = 0;
            var texts = new List<string>();
            var entry = new CustomPinEntry { CommandPinCompleted = new Command(() => completed++), CommandTextChanged = new Command<string>(texts.Add) };

            entry.Text = "12";
            // A non-digit is refused and Text goes back to the last accepted value.
            entry.Text = "12a";
            Assert.Equal("12", entry.Text);

            // Five digits are over the four-digit limit, so the text reverts.
            entry.Text = "12345";
            Assert.Equal("12", entry.Text);

            // All-letter text reverts as well, and the completion command has not run.
            entry.Text = "abcd";
            Assert.Equal("12", entry.Text);
            Assert.Equal(0, completed);

            // The fourth digit completes the PIN: CommandPinCompleted runs once and the text is
            // also sent to CommandTextChanged.
            entry.Text = "1234";
            Assert.Equal("1234", entry.Text);
            Assert.Equal(1, completed);
            Assert.Equal("1234", texts.Last());
        }

        [Fact]
        public void CustomNumericEntryKeepsOnlyNumbers()
        {
            // PositiveOnly refuses a minus sign, so "-12" ends as "12".
            var entry = new CustomNumericEntry { PositiveOnly = true };

            entry.Text = "12";
            entry.Text = "12x";
            Assert.Equal("12", entry.Text);

            entry.Text = "-12";
            Assert.Equal("12", entry.Text);

            // The decimal is written with the current culture's separator, which the entry accepts
            // unchanged.
            entry.Text = (12.5m).ToString(CultureInfo.CurrentCulture);
            Assert.Equal((12.5m).ToString(CultureInfo.CurrentCulture), entry.Text);

            // Not reacting to text changes leaves the typed text as it is, once
            int changes = 0;
            // Fails the test if Text changes ten or more times, which would show the entry
            // rewriting its own text in a loop.
            entry.TextChanged += (sender, e) => Assert.True(++changes < 10, "The text keeps changing");
            entry.ShouldReactToTextChanged = false;
            entry.Text = "12x";
            Assert.Equal("12x", entry.Text);
        }

        [Fact]
        public void CustomAutoCompleteEntryFiltersItsItemsByTheTypedText()
        {
            var autoComplete = new CustomAutoCompleteEntry { DisplayMemberPath = nameof(Item.Description) };
            autoComplete.ItemsSource = new List<Item>
            {
                new Item { Description = "Banana" },
                new Item { Description = "Mango" },
                new Item { Description = "Cherry" },
                new Item { Description = null }
            };
            // The control's content is a Grid holding one CollectionView, which shows the filtered
            // items.
            var collectionView = ((Grid)autoComplete.Content).Children.OfType<CollectionView>().Single();

            // "an" is found inside Banana and Mango but not in Cherry; the item with a null
            // description matches nothing.
            autoComplete.SearchEntry.Text = "an";

            var shown = ((IEnumerable<BaseModel>)collectionView.ItemsSource).ToList();
            Assert.Equal(new[] { "Banana", "Mango" }, shown.Where(x => !x.IsAutoCompleteGeneratedItem).Select(x => x.PickerDisplayText));
            // Unreferenced text is allowed by default, so the typed text is offered first
            Assert.Equal("an", shown.First(x => x.IsAutoCompleteGeneratedItem).PickerDisplayText);

            autoComplete.SearchEntry.Text = "";
            // Empty text shows all four items again, the null one included.
            Assert.Equal(4, ((IEnumerable<BaseModel>)collectionView.ItemsSource).Count());
        }

        [Fact]
        public void CustomAutoCompleteEntryFromMarkupRunsItsCommandWithTheTypedText()
        {
            var selected = new List<object>();
            var autoComplete = new CustomAutoCompleteEntry { DisplayMemberPath = nameof(Item.Description), CommandItemSelected = new Command<object>(selected.Add) };
            autoComplete.ItemsSource = new List<Item> { new Item { Description = "Banana" } };
            var collectionView = ((Grid)autoComplete.Content).Children.OfType<CollectionView>().Single();

            autoComplete.SearchEntry.Text = "Kiwi";
            // Selecting the generated item runs CommandItemSelected once, with a model whose
            // display text is the typed text.
            collectionView.SelectedItem = ((IEnumerable<BaseModel>)collectionView.ItemsSource).Single(x => x.IsAutoCompleteGeneratedItem);

            Assert.Equal("Kiwi", Assert.IsAssignableFrom<BaseModel>(Assert.Single(selected)).PickerDisplayText);
        }

        [Fact]
        public void CustomDrawerViewStaysOpenAfterASecondSwipeUp()
        {
            // The drawer is laid out for Android here, and animations are switched off; finally
            // restores the default ticker, and each new test's constructor resets the platform.
            Device.PlatformServices = DispatchProxy.Create<IPlatformServices, AndroidPlatformServices>();
            Ticker.SetDefault(new AnimationsOffTicker());
            try
            {
                // Children are taken by position: the layout's second child is the backdrop and
                // the third is the drawer, with a pan gesture as its first recognizer.
                var layout = (RelativeLayout)((Grid)new CustomDrawerView().Content).Children[0];
                var backdrop = layout.Children[1];
                var drawer = layout.Children[2];
                var pan = (IPanGestureController)drawer.GestureRecognizers[0];
                // Sends each value as the pan's total Y offset, then completes the gesture;
                // negative values move up.
                void Swipe(params double[] totalsY)
                {
                    foreach (var totalY in totalsY)
                        pan.SendPan(drawer, 0, totalY, 1);
                    pan.SendPanCompleted(drawer, 1);
                }

                // A swipe up opens the drawer, and the open drawer's backdrop takes touches.
                Swipe(-20, -100);
                Assert.False(backdrop.InputTransparent);

                // The finger first moves a little down, within the dead zone, then up
                Swipe(2, -20, -100);
                // A second upward swipe leaves the drawer open.
                Assert.False(backdrop.InputTransparent);

                // A swipe down closes it, and the backdrop lets touches through again.
                Swipe(20, 100);
                Assert.True(backdrop.InputTransparent);
            }
            finally
            {
                Ticker.SetDefault(null);
            }
        }
    }
}
