/*
 * Styles the multi-line editor's native FormsEditText the same way the date picker renderer styles
 * its text box. A GradientDrawable holds the element's fill color, a corner radius and a stroke,
 * and the element's padding is converted to pixels. Both are applied together whenever the control
 * is created or a styling property changes. Other property changes go straight to the base
 * renderer.
 */
using Android.Content;
using Android.Graphics.Drawables;
using JalteTo.Mobile.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(BCard.Droid.CustomRenderers.CustomEditorRenderer))]

namespace BCard.Droid.CustomRenderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Element cast to CustomEditor, giving access to CornerRadius, BorderThickness,
        /// BorderColor and Padding.
        /// </summary>
        public CustomEditor ElementV2 => Element as CustomEditor;

        protected override Xamarin.Forms.Platform.Android.FormsEditText CreateNativeControl()
        {
            // Styles the freshly built control before returning it, without going through the
            // Control property.
            var control = base.CreateNativeControl();
            UpdateBackground(control);
            return control;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The three border properties share one rebuild. The base call still runs afterwards,
            // so the stock editor handling is kept.
            if (e.PropertyName == CustomEditor.CornerRadiusProperty.PropertyName)
            {
                UpdateBackground();
            }
            else if (e.PropertyName == CustomEditor.BorderThicknessProperty.PropertyName)
            {
                UpdateBackground();
            }
            else if (e.PropertyName == CustomEditor.BorderColorProperty.PropertyName)
            {
                UpdateBackground();
            }

            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Overrides the base color handling, so a new BackgroundColor becomes the drawable's fill
        /// and keeps the corners and stroke.
        /// </summary>
        protected override void UpdateBackgroundColor()
        {
            UpdateBackground();
        }

        protected void UpdateBackground(Xamarin.Forms.Platform.Android.FormsEditText control)
        {
            if (control == null)
            {
                return;
            }

            var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
            gradientDrawable.SetColor(Element.BackgroundColor.ToAndroid());
            // Converted from device-independent units; at density 3.0, a thickness of 1 gives a 3
            // px stroke.
            gradientDrawable.SetCornerRadius(Context.ToPixels(ElementV2.CornerRadius));
            gradientDrawable.SetStroke((int)Context.ToPixels(ElementV2.BorderThickness), ElementV2.BorderColor.ToAndroid());

            control.SetBackground(gradientDrawable);


            int padTop = (int)Context.ToPixels(ElementV2.Padding.Top);
            int padBot = (int)Context.ToPixels(ElementV2.Padding.Bottom);
            int padLeft = (int)Context.ToPixels(ElementV2.Padding.Left);
            int padRight = (int)Context.ToPixels(ElementV2.Padding.Right);

            // Using the native Editor control, SetPadding is applied here explicitly
            control.SetPadding(padLeft , padTop, padRight, padBot);

        }

        protected void UpdateBackground()
        {
            UpdateBackground(Control);
        }
    }
}
