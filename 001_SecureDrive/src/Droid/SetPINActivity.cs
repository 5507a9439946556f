/*
 * Hosts the Xamarin.Forms PIN-setting page in its own activity, choosing the page's context from
 * the "activity" intent extra. When the page sends "Close", the activity broadcasts "CloseLogin"
 * and finishes. The subscription is removed again in OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Views;
using Android.Net;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SecureDrive.Model.ConnectedClients;
using Android.Support.V4.Content;
using static Android.Support.V4.Content.FileProvider;

namespace SecureDrive.Droid
{
    [Activity(Label = "SetPINActivity", Icon = "@drawable/ic_launcher", Theme = "@style/CustomActionBarTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SetPINActivity : AndroidActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var req = this.Intent.GetStringExtra("activity");
            // The service container and Forms must be ready before the page below is built.
            UnityContainerHelper.Ensure();
            Forms.Init(this, bundle);

            MessagingCenter.Subscribe<SetPINPage>(this, "Close", x =>
            {
                MessagingCenter.Send<SetPINActivity>(this, "CloseLogin");
                Finish();
            });

            Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            // Any other value of the extra, or no value at all, leaves the activity without a
            // page.
            if (req == "MainActivity")
            {
                SetPage(new NavigationPage(new SetPINPage(MainActivity.Instance, false)));
            }
            else if (req == "LoginActivity")
            {
                SetPage(new NavigationPage(new SetPINPage(LoginActivity.Instance, false)));
            }
        }


        protected override void OnResume()
        {
            base.OnResume();
            // Sets Alert_Android.CurrentContext to this activity every time it comes back to the
            // front.
            Alert_Android.CurrentContext = this;
        }

        protected override void OnDestroy()
        {
            // A PIN activity launched again subscribes anew, so this one's handler goes.
            MessagingCenter.Unsubscribe<SetPINPage>(this, "Close");
            base.OnDestroy();
        }

        /// <summary>
        /// Left empty so that Back does nothing; the screen leaves through the page's "Close"
        /// message.
        /// </summary>
        public override void OnBackPressed()
        {
        }

    }
}
