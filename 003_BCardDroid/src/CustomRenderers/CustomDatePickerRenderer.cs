/*
 * Gives the date picker's native text box a rounded, bordered background and custom padding, taken
 * from the CustomDatePicker element. Any change to corner radius, border thickness, border color
 * or background color rebuilds one GradientDrawable and sets the padding again. The first build
 * happens as soon as the native control is created.
 */
using Android.Content;
using JalteTo.Mobile.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomDatePicker), typeof(BCard.Droid.CustomRenderers.CustomDatePickerRenderer))]

namespace BCard.Droid.CustomRenderers
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Context context) : base(context)
        {           
        }

        /// <summary>
        /// Null when Element is not a CustomDatePicker; UpdateBackground reads corner, border and
        /// padding values through it.
        /// </summary>
        public CustomDatePicker ElementV2 => Element as CustomDatePicker;

        protected override Android.Widget.EditText CreateNativeControl()
        {
            // The new control is passed in directly rather than read from Control, so it already
            // has its drawable when it is returned.
            var control = base.CreateNativeControl();
            UpdateBackground(control);
            return control;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == CustomDatePicker.CornerRadiusProperty.PropertyName)
            {
                UpdateBackground();
            }
            else if (e.PropertyName == CustomDatePicker.BorderThicknessProperty.PropertyName)
            {
                UpdateBackground();
            }
            else if (e.PropertyName == CustomDatePicker.BorderColorProperty.PropertyName)
            {
                UpdateBackground();
            }

            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Replaces the base handling, so a background color change is painted into the rounded
        /// drawable rather than over it.
        /// </summary>
        protected override void UpdateBackgroundColor()
        {
            UpdateBackground();
        }

        protected void UpdateBackground(Android.Widget.EditText control)
        {
            if (control == null)
            {
                return;
            }

            var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
            gradientDrawable.SetColor(Element.BackgroundColor.ToAndroid());
            // Values are in device-independent units: at density 2.0 a radius of 8 becomes 16 px.
            // The int cast truncates the stroke, so 1.5 at density 1.5 gives 2 px.
            gradientDrawable.SetCornerRadius(Context.ToPixels(ElementV2.CornerRadius));
            gradientDrawable.SetStroke((int)Context.ToPixels(ElementV2.BorderThickness), ElementV2.BorderColor.ToAndroid());

            control.SetBackground(gradientDrawable);

            int padTop = (int)Context.ToPixels(ElementV2.Padding.Top);
            int padBot = (int)Context.ToPixels(ElementV2.Padding.Bottom);
            int padLeft = (int)Context.ToPixels(ElementV2.Padding.Left);
            int padRight = (int)Context.ToPixels(ElementV2.Padding.Right);

            control.SetPadding(padLeft, padTop, padRight, padBot);
        }

        protected void UpdateBackground()
        {
            UpdateBackground(Control);
        }
    }
}
