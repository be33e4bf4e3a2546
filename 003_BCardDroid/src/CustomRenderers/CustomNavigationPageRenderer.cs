/*
 * Lays out the Android view for a CustomNavigationPage. The base layout runs with the page's
 * IgnoreLayoutChange flag held true, and the flag is cleared afterwards. The page's container area
 * is then set to the full renderer bounds, and every child except the AppCompat toolbar is
 * stretched over that whole area.
 */
using Android.Content;
using ARelativeLayout = Android.Widget.RelativeLayout;
using AView = Android.Views.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.AppCompat.App;
using Android.Views;
using JalteTo.Mobile.Controls;
using Rectangle = Xamarin.Forms.Rectangle;

[assembly: ExportRenderer(typeof(CustomNavigationPage), typeof(BCard.Droid.CustomRenderers.CustomNavigationPageRenderer))]

namespace BCard.Droid.CustomRenderers
{
    public class CustomNavigationPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        public CustomNavigationPageRenderer(Context context) : base(context)
        {
        }

        private IPageController PageController => Element;

        private CustomNavigationPage CustomNavigationPage => Element as CustomNavigationPage;

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The flag is true only for the duration of the base layout pass.
            CustomNavigationPage.IgnoreLayoutChange = true;
            base.OnLayout(changed, l, t, r, b);
            CustomNavigationPage.IgnoreLayoutChange = false;

            var height = b - t;

            // The renderer bounds are pixels, so FromPixels converts them to Xamarin.Forms units;
            // for example, 1080 px wide at density 3 gives a width of 360.
            PageController.ContainerArea = new Xamarin.Forms.Rectangle(0, 0, Context.FromPixels(r - l), Context.FromPixels(height));

            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                // The toolbar keeps the position the base layout gave it, so the other children
                // start at the top edge, beneath it.
                if (child is AndroidX.AppCompat.Widget.Toolbar)
                    continue;

                child.Layout(0, 0, r - l, height);
            }
        }
    }
}
