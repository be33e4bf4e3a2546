// Stand-in for the NuGet package ZXing.Net.Mobile.Forms: ZXing.Net.Mobile.Forms.ZXingBarcodeImageView,
// the value, format and options of the barcode that the platform renderer draws (the phone shows the value).
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        #region Bindable properties

        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(
            nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE, BindingMode.TwoWay);

        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(
            nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// Each view here gets its own EncodingOptions from the default value creator, whereas
        /// ZXing.Net.Mobile.Forms gives one EncodingOptions instance as the default value that all
        /// its views share.
        /// </summary>
        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(
            nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), default(EncodingOptions), BindingMode.TwoWay,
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

        #endregion
    }
}
