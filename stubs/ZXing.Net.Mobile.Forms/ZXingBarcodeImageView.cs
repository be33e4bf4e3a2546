// Stand-in for the NuGet package ZXing.Net.Mobile.Forms: ZXing.Net.Mobile.Forms.ZXingBarcodeImageView.
// Whenever the value, format or options change, the value is encoded through ZXing.Net and shown as a PNG
// (BarcodeMatrix and BarcodePng keep what was encoded, so it can be read back).
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        #region Bindable properties

        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(
            nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Regenerate());

        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(
            nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), string.Empty, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Regenerate());

        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(
            nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), default(EncodingOptions), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Regenerate(),
            defaultValueCreator: bindable => new EncodingOptions());

        #endregion

        #region Properties

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        /// <summary>The last encoded barcode (null while there is no value).</summary>
        public BitMatrix BarcodeMatrix { get; private set; }

        /// <summary>The last encoded barcode as PNG file bytes (null while there is no value).</summary>
        public byte[] BarcodePng { get; private set; }

        #endregion

        #region Methods

        private void Regenerate()
        {
            // Nothing to draw without a value (an empty value cannot be encoded).
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                BarcodeMatrix = null;
                BarcodePng = null;
                Source = null;
                return;
            }

            var writer = new BarcodeWriterGeneric
            {
                Format = BarcodeFormat,
                Options = BarcodeOptions ?? new EncodingOptions()
            };
            BarcodeMatrix = writer.Encode(BarcodeValue);
            byte[] png = PngWriter.Write(BarcodeMatrix);
            BarcodePng = png;
            Source = ImageSource.FromStream(() => new MemoryStream(png));
        }

        #endregion
    }
}
