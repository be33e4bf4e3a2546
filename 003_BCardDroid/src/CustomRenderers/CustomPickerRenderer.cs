/*
 * Renders CustomPicker on Android as an EditText whose background is a GradientDrawable built from
 * the element's background color, corner radius, border thickness and border color, with the
 * element's padding applied. The background is built when the native control is created. It is
 * rebuilt when any of the three border or corner properties change, or when the base renderer asks
 * for a background color update. All sizes are converted from Xamarin.Forms units to pixels.
 */
using JalteTo.Mobile.Controls;
using Android.Views.InputMethods;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using AColor = Android.Graphics.Color;
using Color = Xamarin.Forms.Color;
using Xamarin.Forms.Internals;
using Android.Graphics.Drawables;
using Android.Content.Res;

[assembly: ExportRenderer(typeof(CustomPicker), typeof(BCard.Droid.CustomRenderers.CustomPickerRenderer))]

namespace BCard.Droid.CustomRenderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
        }
        public CustomPicker ElementV2 => Element as CustomPicker;

        protected override EditText CreateNativeControl()
        {
            var editText = base.CreateNativeControl();

            // The new EditText is passed directly here, because the parameterless overload reads
            // Control instead.
            UpdateBackground(editText);

            return editText;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CustomPicker.CornerRadiusProperty.PropertyName)
            {
                UpdateBackground();
            }
            else if (e.PropertyName == CustomPicker.BorderThicknessProperty.PropertyName)
            {
                UpdateBackground();
            }
            else if (e.PropertyName == CustomPicker.BorderColorProperty.PropertyName)
            {
                UpdateBackground();
            }

            // Base handling still runs for every property, including the three handled above.
            base.OnElementPropertyChanged(sender, e);
        }

        protected override void UpdateBackgroundColor()
        {
            // Instead of only setting a color, this rebuilds the whole drawable, so a
            // BackgroundColor change keeps the corners, border and padding.
            UpdateBackground();
        }

        protected void UpdateBackground(EditText control)
        {
            if (control == null)
            {
                // Covers calls made before a native control exists.
                return;
            }

            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetColor(Element.BackgroundColor.ToAndroid());
            gradientDrawable.SetCornerRadius(Context.ToPixels(ElementV2.CornerRadius));
            // The stroke width is truncated to whole pixels; for example, 1.5 units at density 1.5
            // gives 2.25, which becomes 2 px.
            gradientDrawable.SetStroke((int)Context.ToPixels(ElementV2.BorderThickness), ElementV2.BorderColor.ToAndroid());

            control.SetBackground(gradientDrawable);

            var paddingTop = (int)Context.ToPixels(ElementV2.Padding.Top);
            var paddingBottom = (int)Context.ToPixels(ElementV2.Padding.Bottom);

            var paddingLeft = (int)Context.ToPixels(ElementV2.Padding.Left);
            var paddingRight = (int)Context.ToPixels(ElementV2.Padding.Right);

            // Each side is converted and truncated separately, then passed in SetPadding's left,
            // top, right, bottom order.
            control.SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
        }

        protected void UpdateBackground()
        {
            // Goes through the null check in the overload, since Control may not exist yet.
            UpdateBackground(Control);
        }
    }
}
