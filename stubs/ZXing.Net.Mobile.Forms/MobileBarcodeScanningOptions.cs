// Stand-in for the NuGet package ZXing.Net.Mobile (ZXing.Net.Mobile.Core): ZXing.Mobile.MobileBarcodeScanningOptions,
// the scanner's options: which formats to look for.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool? TryHarder { get; set; }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }
}
