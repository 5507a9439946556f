/*
 * Hosts the shared PIN-request page in its own portrait activity. On create and on each resume,
 * the activity makes itself the context that PopUpService uses for dialogs, and it keeps the soft
 * keyboard shown. The back button is ignored, so the activity ends only when the page sends
 * "Close"; that sets the result to Ok and finishes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using SecureDrive.Api.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SecureDrive.Droid;
using Android.Runtime;
using Android.Content.PM;
using Android.Views;
using Android.Views.InputMethods;

namespace SecureDrive.Droid
{
    [Activity(Label = "RequestPINActivity", Theme = "@style/CustomActionBarTheme", ConfigurationChanges = (ConfigChanges.ScreenSize | ConfigChanges.Orientation), ScreenOrientation = ScreenOrientation.Portrait)]
    public class RequestPINActivity : AndroidActivity
    {                
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The container setup runs before Forms.Init and before the page is constructed.
            UnityContainerHelper.Ensure();
                Forms.Init(this, bundle);

            // The subscription is made before the page exists, so a "Close" message from it is not
            // missed.
            MessagingCenter.Subscribe<RequestPINPage>(this, "Close", (page) =>
             {
                 SetResult(Result.Ok);
                  Finish();
             });

            Alert_Android.CurrentContext = this;

            this.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);

            SetPage(new RequestPINPage(MainActivity.Instance));
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Resuming sets the current context back to this activity, so popups open here and not
            // on an activity shown earlier.
            Alert_Android.CurrentContext = this;
        }

        /// <summary>
        /// An empty override, so back never leaves the PIN screen.
        /// </summary>
        public override void OnBackPressed()
        {
            //do nothing
        }
    }
}
