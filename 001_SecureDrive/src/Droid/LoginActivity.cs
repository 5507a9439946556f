/*
 * Shows the login screen as a portrait-only Android activity by building a page from
 * App.GetLoginPage and handing it to SetPage. Two MessagingCenter subscriptions close it: "Close"
 * from LoginPage sets MainActivity.Instance.DontShowLogin to true, and "CloseLogin" from
 * SetPINActivity sets it to false. Both then dismiss the page's popup and finish the activity. The
 * static Instance points at the most recently created login activity.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using SecureDrive.Droid;
using SecureDrive.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SecureDrive.Extensions;
using Android.Content;

namespace SecureDrive.Droid
{
	/// <summary>
	/// Handling orientation and screen-size changes here keeps the activity alive on rotation, so
	/// OnCreate does not run again and subscribe a second time.
	/// </summary>
	[Activity (Label = "LoginActivity", 
		Theme = "@style/CustomActionBarTheme", 
		ConfigurationChanges=(Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize),
		ScreenOrientation= Android.Content.PM.ScreenOrientation.Portrait
		)]
	public class LoginActivity : AndroidActivity, ILoginManager
	{
		private static LoginActivity instance = null;

		public static LoginActivity Instance {
			get {
				return instance;
			}
		}

		ContentPage page;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			instance = this;

			UnityContainerHelper.Ensure ();

			Xamarin.Forms.Forms.Init (this, bundle);

			MessagingCenter.Subscribe<LoginPage> (this, "Close", (obj) => {
				MainActivity.Instance.DontShowLogin = true;
				page.DismissPopup();
				Finish ();
			});

			MessagingCenter.Subscribe<SetPINActivity> (this, "CloseLogin", (obj) => {
				MainActivity.Instance.DontShowLogin = false;
				page.DismissPopup();
				Finish ();
			});

			Alert_Android.CurrentContext = this;

			page = (ContentPage)App.GetLoginPage (this);

			SetPage (page);

		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Setting the alert context again on resume makes alerts use this activity after
			// returning from another screen, such as SetPINActivity.
			Alert_Android.CurrentContext = this;
		}

		protected override void OnDestroy ()
		{
			// A login activity created again subscribes anew, so this one's handlers go, and
			// Instance lets go of it unless a newer one has taken its place.
			MessagingCenter.Unsubscribe<LoginPage> (this, "Close");
			MessagingCenter.Unsubscribe<SetPINActivity> (this, "CloseLogin");
			if (instance == this)
				instance = null;
			base.OnDestroy ();
		}

		/// <summary>
		/// Back is swallowed, so the screen closes only through the messages above or ShowFilePage.
		/// </summary>
		public override void OnBackPressed()
		{
			//Do Nothing.
		}

		public void ShowBrowserFilePage ()
		{
		}

		public void ShowFilePage (FilePage fp)
		{
			Finish ();
		}

		public void ShowFolderPage ()
		{
		}

		public void ShowLoginPage ()
		{
		}

		public void ShowRequestPINPage ()
		{
		}

		public void ShowSetPINPage ()
		{
			Intent intent = new Intent(this, typeof(SetPINActivity));
			intent.PutExtra("activity", "LoginActivity");
			StartActivity(intent);
		}


		public void ShowFolderPage (FolderPage fp)
		{
		}
	}
}
