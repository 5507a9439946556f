/*
 * Hosts the BrowserFileLayout screen and tracks a current directory path, which starts at the
 * external storage root. The instance created last is exposed statically. OnBackPressed trims one
 * folder from the path before the activity closes, and leaving the activity finishes it and sets
 * MainActivity.DontShowLogin.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;

using Android.Views;

namespace SecureDrive.Droid
{
    [Activity(Theme = "@style/CustomActionBarTheme",
        Label = "Carica file",
        ParentActivity = typeof(MainActivity),
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "SecureDrive.Droid.MainActivity")]
    public class BrowserFileActivity : Activity
    {
        private string _defaultInitialDirectory = Android.OS.Environment.ExternalStorageDirectory.ToString();
        private static BrowserFileActivity instance;

        public static BrowserFileActivity Instance
        {
            get { return instance; }
        }

        public String currenceDirectory
        {
            get
            {
                return _defaultInitialDirectory;
            }
            set
            {
                _defaultInitialDirectory = value;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            instance = this;

            SetContentView(Resource.Layout.BrowserFileLayout);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            ActionBar.SetDisplayShowHomeEnabled(true);
            ActionBar.SetDisplayShowTitleEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.Title = "Carica File";
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnPause()
        {
            // Calling Finish in OnPause removes the activity as soon as another screen covers it.
            Finish();
            base.OnPause();
            MainActivity.Instance.DontShowLogin = true;
        }

        public override void OnBackPressed()
        {
            string[] dirs = Instance.currenceDirectory.Split('/');
            string newUri = string.Empty;
            if (Instance.currenceDirectory != "Home")
            {
                
                // With a path ending in '/', such as /storage/emulated/0/Download/, the split
                // gives Download as the second-to-last segment, and cutting Download/ leaves
                // /storage/emulated/0/.
                newUri = Instance.currenceDirectory.Substring(0, Instance.currenceDirectory.Length - (dirs[dirs.Length - 2] + "/").Length);
            };
            // Home, or a cut that leaves nothing, resets the path to /.
            Instance.currenceDirectory = newUri == string.Empty ? "/" : newUri;
            base.OnBackPressed();
        }

    }

}
