#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.ViewModels;
using GaltaDor.Views;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;

#endregion

namespace GaltaDor.Tests
{
    /// <summary>The utility screens: date picker, loading popup, barcode reader, camera picture, auto-complete picker.</summary>
    public class UtilityScreensTests : IDisposable
    {
        #region Helpers

        /// <summary>
        /// The stopped phone leaves Xamarin.Forms' platform services behind (its main thread no longer runs); the tests
        /// without a phone that come later put their own in place only when there are none.
        /// </summary>
        public void Dispose() => Device.PlatformServices = null;

        /// <summary>A page of the app that opens a screen and records what comes back to it.</summary>
        private class OpenerViewModel : ViewModelBase
        {
            public List<object> Received { get; } = new List<object>();

            public OpenerViewModel() : base(ViewModelLocator.Resolve<INavigationService>()) { }

            public override Task InitializeAsync(object navigationData)
            {
                Received.Add(navigationData);
                return Task.CompletedTask;
            }
        }

        /// <summary>Runs app code on the phone's main thread (where no page of the app leads) and waits until the app is idle.</summary>
        private static async Task OnPhone(PhoneFixture f, Func<Task> action)
        {
            f.Phone.MainThread.Post(() => _ = action());
            await f.Phone.WaitIdleAsync();
        }

        /// <summary>Writes a picture of a barcode to a PNG file in the phone's data folder.</summary>
        private static string BarcodePicture(PhoneFixture f, BarcodeFormat format, string text)
        {
            var writer = new BarcodeWriterPixelData { Format = format, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300, Margin = 10 } };
            var pixels = writer.Write(text);
            var path = Path.Combine(f.DataDirectory, format + ".png");
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888)))
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }
            return path;
        }

        #endregion

        [Fact]
        public async Task DatePickerFromProfileDiscardKeepsTheDate()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn("priya.ramsamy@example.com", "2468");
            await f.Tab("Profile");
            Assert.Contains("Date Of Birth | 12 Mar 1990", f.Screen());

            await f.Act("tap", "Date Of Birth");
            await f.Act("pick", "picker (Day)", "20");
            await f.Act("tap", "Discard");
            Assert.Contains("Date Of Birth | 12 Mar 1990", f.Screen());
        }

        [Fact]
        public async Task LoadingPopupCancelStopsTheSyncAndCloses()
        {
            await using var f = await PhoneFixture.StartAsync();
            await f.SignIn("alex.morgan@example.com", "1234");
            await f.Tab("Contacts");

            // The servers answer nothing while the gate is held: the sync waits under the loading popup.
            using var held = new ManualResetEventSlim();
            using var release = new ManualResetEventSlim();
            var servers = new Thread(() => { lock (f.Store.Gate) { held.Set(); release.Wait(); } });
            servers.Start();
            held.Wait();
            try
            {
                f.Phone.Timeout = TimeSpan.FromSeconds(2);
                f.Screen();
                await f.Phone.Run("tap 2");
                await f.Act("tap", "Sync");
                Assert.Contains("(PopupLoadingView)", f.Screen());
                Assert.Contains("Syncing contacts", f.Screen());

                await f.Act("tap", "Cancel");
                Assert.DoesNotContain("PopupLoadingView", f.Screen());

                // The back button cancels as well.
                await f.Phone.Run("tap 2");
                await f.Act("tap", "Sync");
                Assert.Contains("(PopupLoadingView)", f.Screen());
                await f.Phone.Run("back");
                Assert.DoesNotContain("PopupLoadingView", f.Screen());
                Assert.Empty(f.Phone.Dialogs);
            }
            finally
            {
                release.Set();
                servers.Join();
            }
            await f.Phone.WaitIdleAsync();
            Assert.DoesNotContain("Jane DOE", f.Screen());
        }

        [Fact]
        public async Task BarcodeReaderKeepsOnlyTheAskedFormatsAndReturnsTheText()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn("priya.ramsamy@example.com", "2468");
            string qrCode = BarcodePicture(f, BarcodeFormat.QR_CODE, "MEMBER-0002");
            string code128 = BarcodePicture(f, BarcodeFormat.CODE_128, "TICKET-42");

            // No page of the app opens the reader: a page opens it asking for QR codes only.
            var opener = new OpenerViewModel();
            await OnPhone(f, async () =>
            {
                await Shell.Current.Navigation.PushAsync(new ContentPage { BindingContext = opener });
                await opener.NavigateToAsync<BarcodeReaderViewModel>(new List<BarcodeFormat> { BarcodeFormat.QR_CODE });
            });
            Assert.Contains("(BarcodeReaderView)", f.Screen());

            await f.Act("type", "barcode scanner", code128);
            Assert.Contains("(BarcodeReaderView)", f.Screen());
            Assert.Empty(opener.Received);

            await f.Act("type", "barcode scanner", qrCode);
            Assert.DoesNotContain("(BarcodeReaderView)", f.Screen());
            Assert.Equal("MEMBER-0002", Assert.Single(opener.Received));

            // The simulate command returns its sample.
            await OnPhone(f, () => opener.NavigateToAsync<BarcodeReaderViewModel>(new List<BarcodeFormat> { BarcodeFormat.QR_CODE }));
            await f.Act("tap", "Try");
            Assert.Equal("K270187410010D", opener.Received.Last());
        }

        [Fact]
        public async Task CameraPictureReturnsThePictureWithRemarksToTheCaller()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn("priya.ramsamy@example.com", "2468");
            string picture = BarcodePicture(f, BarcodeFormat.QR_CODE, "PHOTO");

            // No page of the app opens the camera page: a page opens it and gets back what ProfileViewModel expects.
            var opener = new OpenerViewModel();
            await OnPhone(f, async () =>
            {
                await Shell.Current.Navigation.PushAsync(new ContentPage { BindingContext = opener });
                await opener.NavigateToModalAsync<CameraPictureViewModel>();
            });
            await f.Act("tap", "(button)");                 // take a picture
            await f.Phone.Answer(picture);
            await f.Act("type", "comment", "Taken at the kiosk");
            await f.Act("tap", "Accept");

            Assert.DoesNotContain("(CameraPictureView)", f.Screen());
            var cameraPicture = Assert.IsType<CameraPicture>(Assert.Single(opener.Received));
            Assert.Equal(File.ReadAllBytes(picture), cameraPicture.PictureBytes);
            Assert.Equal("Taken at the kiosk", cameraPicture.Remarks);
        }

        [Fact]
        public async Task AutoCompletePickerPageFiltersAndReturnsThePickedItem()
        {
            await using var f = await PhoneFixture.StartAsync(loyalty: true);
            await f.SignIn("priya.ramsamy@example.com", "2468");
            await f.Tab("Profile");

            // The page as the sign-up builds it (SignUpViewModel.OnSearchCityLocation), shown over the profile.
            var profile = ViewModelLocator.Resolve<ProfileViewModel>();
            await OnPhone(f, async () =>
            {
                var cities = await ViewModelLocator.Resolve<ICityLocationService>().Get_ByCountry(profile.LoyaltyMember.CountryID);
                await profile.NavigationService.ShowPopupAsync(new AutoCompletePickerPage(profile, cities, "Description"));
            });
            Assert.Contains("Quatre Bornes", f.Screen());

            await f.Act("type", "Search", "CURE");
            Assert.DoesNotContain("Quatre Bornes", f.Screen());
            await f.Act("tap", "Curepipe");

            Assert.Contains("City | Curepipe", f.Screen());
        }
    }
}
