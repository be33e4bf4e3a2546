// Stand-in for the NuGet package ZXing.Net.Mobile.Forms: ZXing.Net.Mobile.Forms.ZXingScannerView.
// There is no camera: the platform (here the phone stand-in) shows the scanner a picture with ScanPictureAsync,
// which decodes the image file through ZXing.Net (SkiaSharp reads the pixels), keeping to Options.PossibleFormats,
// and raises the result as the camera scanner does (Result, OnScanResult, ScanResultCommand).
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        #region Delegates and events

        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        #endregion

        #region Bindable properties

        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(
            nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), default(MobileBarcodeScanningOptions),
            defaultValueCreator: bindable => MobileBarcodeScanningOptions.Default);

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(
            nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true, BindingMode.TwoWay);

        public static readonly BindableProperty ResultProperty = BindableProperty.Create(
            nameof(Result), typeof(Result), typeof(ZXingScannerView), default(Result), BindingMode.OneWayToSource);

        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(
            nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), default(ICommand));

        #endregion

        #region Properties

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        #endregion

        #region Methods

        public void RaiseScanResult(Result result)
        {
            Result = result;
            OnScanResult?.Invoke(Result);
            ScanResultCommand?.Execute(Result);
        }

        /// <summary>
        /// Holds the picture in the image file at <paramref name="imagePath"/> before the camera: while the view is
        /// scanning and analysing, a barcode of one of the possible formats found in it is raised as the scan result.
        /// Returns that result, or null when the scanner is off or nothing was found.
        /// </summary>
        public async Task<Result> ScanPictureAsync(string imagePath)
        {
            if (!IsScanning || !IsAnalyzing)
                return null;

            MobileBarcodeScanningOptions options = Options ?? MobileBarcodeScanningOptions.Default;
            Result result = await Task.Run(() => Decode(imagePath, options));

            if (result != null)
                RaiseScanResult(result);

            return result;
        }

        private static Result Decode(string imagePath, MobileBarcodeScanningOptions options)
        {
            using (SKBitmap decoded = SKBitmap.Decode(imagePath))
            {
                if (decoded == null)
                    throw new System.ArgumentException($"Not an image file: {imagePath}", nameof(imagePath));

                using (SKBitmap rgba = decoded.Copy(SKColorType.Rgba8888))
                {
                    var source = new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                    var reader = new BarcodeReaderGeneric { AutoRotate = true };
                    if (options.PossibleFormats != null && options.PossibleFormats.Count > 0)
                        reader.Options.PossibleFormats = new List<BarcodeFormat>(options.PossibleFormats);
                    if (options.TryHarder.HasValue)
                        reader.Options.TryHarder = options.TryHarder.Value;

                    return reader.Decode(source);
                }
            }
        }

        #endregion
    }
}
