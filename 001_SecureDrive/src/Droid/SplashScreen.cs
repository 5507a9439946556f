/*
 * Launcher activity that shows the splash theme, starts MainActivity and finishes at once. Because
 * of NoHistory it stays off the back stack, so pressing Back in MainActivity never returns here.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;

namespace SecureDrive.Droid
{
    [Activity(Label = "SecureDrive",
              MainLauncher = true,
              NoHistory = true,
              Theme = "@style/Theme.Splash",
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Intent intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
            Finish();
        }
    }
}
