using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.AppCompat.App;

namespace BCard.Droid
{
    /// <summary>
    /// NoHistory keeps the splash off the back stack, so Back from MainActivity never returns here.
    /// </summary>
    [Activity(
        Theme = "@style/Theme.Splash",
        NoHistory = true,
        MainLauncher = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleInstance)]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        ///  Simply continue to the MainActivity
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            InvokeMainActivity();
        }

        /// <summary>
        /// A fresh intent is used; the launching intent's extras (a notification's "id") are copied onto it.
        /// </summary>
        private void InvokeMainActivity()
        {
            var activityIntent = new Intent(this, typeof(MainActivity));
            activityIntent.PutExtras(Intent);
            StartActivity(activityIntent);
        }
    }
}
