/*
 * Tests drive a simulated phone through PhoneFixture: they start it, sign in, perform actions by
 * tapping visible labels, and then assert on the screen text, the phone's Said log and its
 * dialogs. Each test gets a signed-in fixture from SignedInAsync and disposes it through await
 * using. Server-side data sits in f.Store, and tests read or change it there to tell apart what
 * the phone stored locally from what the server now holds. The tests cover the card fetch and
 * refresh, the QR pop-up, the share and view actions, and the simulated scan and OCR.
 */
#region using

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

#endregion

namespace GaltaDor.Tests
{
    /// <summary>The business-card module's own card (VcardView): alex.morgan@example.com has a card with phones, addresses, links and documents.</summary>
    public class VcardJobsTests
    {
        #region Helpers

        /// <summary>
        /// Starts a fresh fixture, signs in with the card-holding account and checks that the card
        /// view is on screen before handing the fixture back. The caller owns the fixture and must
        /// dispose it.
        /// </summary>
        private static async Task<PhoneFixture> SignedInAsync()
        {
            var f = await PhoneFixture.StartAsync();
            await f.SignIn("alex.morgan@example.com", "1234");
            Assert.Contains("(VcardView)", f.Screen());
            return f;
        }

        /// <summary>
        /// Returns the first card in the account's server record as a mutable JsonObject. Tests
        /// either change its fields or read VcardData as the expected QR payload.
        /// </summary>
        private static System.Text.Json.Nodes.JsonObject ServerCard(PhoneFixture f) => f.Store.FindByIdentifier("alex.morgan@example.com").Vcards[0].AsObject();

        /// <summary>The value of the QR pop-up's code.</summary>
        private static string QrValue(PhoneFixture f) => f.Phone.MainThread.Invoke(() =>
        {
            // Local recursive iterator that yields an element and then all its logical
            // descendants, depth first. It runs inside MainThread.Invoke because it walks live UI
            // elements. Single() throws unless exactly one barcode view exists, so a call also
            // asserts that exactly one QR pop-up is open.
            IEnumerable<Element> all(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(all));
            return all(f.Phone.CurrentScreen().Page).OfType<ZXingBarcodeImageView>().Single().BarcodeValue;
        });

        #endregion

        [Fact]
        public async Task CardIsFetchedOnceStoredLocallyAndRefreshedOnPull()
        {
            await using var f = await SignedInAsync();
            var screen = f.Screen();
            foreach (var text in new[] { "Head of Partnerships", "+230 5251 0001", "12 Royal Road, Port Louis 11302, Mauritius", "LinkedIn", "Price list 2025" })
                Assert.Contains(text, screen);

            // The server's card changes: the phone keeps showing the stored card, also after a restart, until pulled.
            lock (f.Store.Gate)
            {
                // Both server edits are made while holding the store's Gate lock, so they are
                // applied together.
                ServerCard(f)["JobTitle"] = "Managing Director";
                f.Store.FindByIdentifier("alex.morgan@example.com").Documents[0]["Description"] = "Annual report";
            }
            // Restarts the phone. The old job title and the old document description still showing
            // proves the card came from local storage and was not fetched again.
            f.StartPhone();
            Assert.Contains("Head of Partnerships", f.Screen());
            Assert.Contains("Company profile", f.Screen());

            // Only an explicit pull brings in the server's edits, and the pull control must still
            // be present afterwards.
            await f.Act("refresh", "(pull to refresh)");
            Assert.Contains("Managing Director", f.Screen());
            Assert.Contains("Annual report", f.Screen());
            Assert.Contains("(pull to refresh)", f.Screen());
        }

        [Fact]
        public async Task QrCodeOpensSwitchesBetweenCardAndUrlAndCloses()
        {
            await using var f = await SignedInAsync();
            Assert.DoesNotContain("barcode", f.Screen());

            await f.Act("tap", "F0432");
            // The pop-up opens on the contact payload, toggles to the website URL, then switches
            // back to the same payload.
            Assert.Equal(ServerCard(f)["VcardData"].ToString(), QrValue(f));

            await f.Act("tap", "[ Website ]");
            Assert.Equal("https://bcard.example.com/alex-morgan", QrValue(f));
            await f.Act("tap", "[ Contact ]");
            Assert.Equal(ServerCard(f)["VcardData"].ToString(), QrValue(f));

            await f.Act("tap", "Close");
            Assert.DoesNotContain("barcode", f.Screen());
        }

        [Fact]
        public async Task CardLocationsAddressLinksAndDocumentsAreSharedAndViewed()
        {
            await using var f = await SignedInAsync();
            await f.Act("tap", "F0497");
            await f.Act("tap", "Company Location");
            // The Share and View labels in screen order: department, 2 addresses, then View and Share of 4 links and 2 documents.
            var labels = f.Phone.CurrentScreen().Actions.Where(a => a.Text.EndsWith("] Share") || a.Text.EndsWith("] View")).Select(a => a.Number).ToList();
            // With that order, 0 is the department share, 1 is the first address share, 3 and 4
            // are View and Share of the first link, and 11 and 12 are View and Share of the first
            // document.
            foreach (var i in new[] { 0, 1, 3, 4, 11, 12 })
                await f.Phone.Run($"tap {labels[i]}");

            // The expected list is matched against every share and open line in the log, including
            // any written before this loop.
            Assert.Equal(new[]
            {
                "[share: Alex Morgan] https://bcard.example.com/alex-morgan",
                "[share: Blue Lagoon Digital Ltd] https://maps.google.com/?q=-20.2437,57.4912",
                "[share: Blue Lagoon Digital Ltd] https://maps.google.com/?q=-20.2437,57.4912",
                "[share: Level 4, Ebene Heights, 34 Cybercity] https://maps.google.com/?q=-20.2437,57.4912",
                "[open] https://bluelagoon.example.com",
                "[share: Website] https://bluelagoon.example.com",
                "[open] https://bluelagoon.example.com/docs/company-profile.pdf",
                "[share: Company profile] https://bluelagoon.example.com/docs/company-profile.pdf",
            }, f.Phone.Said.Where(s => s.StartsWith("[share") || s.StartsWith("[open")));
        }

        [Fact]
        public async Task SimulatedScanOpensSampleVcfAndOcrTestShowsPictureText()
        {
            await using var f = await SignedInAsync();
            await f.Act("tap", "F0433");
            // The simulated scan writes a sample vcf into the cache folder and logs an open-file
            // line naming the file and the contact.
            var vcf = Path.Combine(f.DataDirectory, "cache", "John Doe.vcf");
            Assert.Contains($"[open file] {vcf} (John Doe)", f.Phone.Said);
            Assert.Contains("FN:John Doe", File.ReadAllText(vcf));

            var picture = Path.Combine(f.DataDirectory, "card.png");
            // Renders a 900x200 white PNG with 56-pixel black text, so the OCR test has a real
            // image containing known words.
            using (var bitmap = new SKBitmap(900, 200))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.Black, TextSize = 56, IsAntialias = true, Typeface = SKTypeface.Default })
            {
                canvas.Clear(SKColors.White);
                canvas.DrawText("Blue Lagoon Digital", 40, 120, paint);
                using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
                File.WriteAllBytes(picture, data.ToArray());
            }
            // This action asks a Question dialog for a picture path. Answering with the PNG must
            // produce an OCR Result dialog that contains the drawn text.
            await f.Act("tap", "F113A");
            Assert.Equal("Question", f.Phone.Dialogs.Last().Kind);
            await f.Phone.Answer(picture);
            Assert.Equal("OCR Result", f.Phone.Dialogs.Last().Title);
            Assert.Contains("Blue Lagoon Digital", f.Phone.Dialogs.Last().Message);
        }
    }
}
