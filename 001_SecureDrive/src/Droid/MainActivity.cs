/*
 * Hosts the Xamarin.Forms pages on Android and decides whether the PIN request, the login page or
 * the file list is shown, based on the first stored database record, App flags and its own isLogin
 * and DontShowLogin fields. The lifecycle callbacks work as a chain: OnPause marks that the PIN
 * must be retyped, OnRestart then opens the PIN or login screen, and OnActivityResult with request
 * code 3 continues once the PIN screen returns. Files shared from other apps through send intents
 * become name and byte pairs in App.FilesToUpload, and MessagingCenter subscriptions to
 * BackgroundService reload the list. The activity also runs the action bar menu, search, camera
 * capture, sending a downloaded file by e-mail, and a follow-up action after a permission request.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Xamarin.Forms;
using Android.Support.V4.Content;
using SecureDrive.BL.Interfaces;
using SecureDrive.Model.FileList;
using SecureDrive.MimeTypeMap;
using Android.Webkit;
using System.Threading.Tasks;
using Android.Net;
using Android.Provider;
using SecureDrive.BL.Manager;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Environment = Android.OS.Environment;
using Android;
using Permission = Android.Content.PM.Permission;

namespace SecureDrive.Droid
{
    // SingleInstance keeps one instance of this activity in its own task. Listing ScreenSize and
    // Orientation makes Android deliver those changes to the running activity instead of
    // recreating it. The intent filters let other apps send one or several items of the listed
    // MIME families here, and OnCreate or OnActivityResult then reads them.
    [Activity(Label = "SecureDrive", MainLauncher = false,  LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Icon = "@drawable/ic_launcher", Theme = "@style/CustomActionBarTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionPick }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "text/*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "image/*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "audio/*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "video/*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "application/*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "multipart/*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "message/*")]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "text/*")]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "image/*")]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "audio/*")]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "video/*")]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "application/*")]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "multipart/*")]
    [IntentFilter(new[] { Intent.ActionSendMultiple }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "message/*")]

    public class MainActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity, ILoginManager, SearchView.IOnQueryTextListener, SearchView.IOnCloseListener, Android.Views.View.IOnClickListener, IServiceConnection
    {
        #region private attributes
        // Holds true while the login page is shown. ShowFilePage and ShowFolderPage clear it, and
        // ShowLoginPage sets it again. OnBackPressed and OnRestart branch on it.
        bool isLogin = true;
        private List<File> fileList = new List<File>();
        // Set by SendMailActionSend(DetailPage) before the permission check. The parameterless
        // overload reads it once the permission is available.
        private string CompleteFileName;
        // Run by OnRequestPermissionsResult when any requested permission is granted.
        internal Action lastAction;
        #endregion
        #region  public attributes
        // FileProvider.GetUriForFile needs this authority to match the provider the app registers.
        // The camera capture and the e-mail attachment both depend on it.
        public static readonly string FileProviderAuthority = Android.App.Application.Context.PackageName + ".fileprovider";
        // When true, the next OnRestart skips the PIN and login check once and flips it to false.
        // OnPause clears it for remembered logins. Returning from an activity this class started
        // (request codes 0, 1, 3 or the camera) sets it back to true.
        public bool DontShowLogin = true;
        // Toggled by the ShowAll menu item. False means the list is a filtered view, and a back
        // press on the file list restores the full view before it leaves anything.
        public bool ShowAllFiles = true;
        // Assigned in OnCreate, so it refers to the most recently created activity. Message
        // handlers and dialogs reach the activity through it.
        private static MainActivity instance;
        public IFileCellDelegate EventDelegate;
        public FileListAdapter FileListAdapter;
        public ClientListAdapter ClientListAdapter;
        public SessionListAdapter SessionListAdapter;
        public SearchView searchView { get; set; }
        public bool IsRoot;
        public static MainActivity Instance
        {
            get
            {
                return instance;
            }
        }
        public MyServiceBinder myServiceBinder;
        public bool isClientList = false;
        // Set by the StartOperation message and cleared by StopOperation. While true,
        // OnPrepareOptionsMenu shows the sync-in-progress subtitle instead of the last commit
        // date.
        public bool operationsLoading = false;
        // In OnActivityResult (code 3), null means no file page view exists. The login page is
        // then set inside this activity instead of starting LoginActivity.
        public Android.Views.View FilePageView;
        public FileListFragment instanceFragment;
        public ClientListFragment clientFragment;
        public ClipboardManager Clipboard;
        public string intentAction;
        private bool collapse = false;
        public string FolderLevel { get; set; }
        public string Filename { get; set; }
        // Consumed by the next OnRestart, which sends the user to LoginActivity unless a PIN
        // retype is pending.
        public bool IsClientDisconnected = false;
        public bool IsStopped = false;
        #endregion

        #region Activity life cycle
        protected override void OnCreate(Bundle bundle)
        {
            // base methods
            base.OnCreate(bundle);

            // The launching intent is read before anything else. For a share, its action and MIME
            // type select handleFile or handleFileMultiple.
            Intent startupIntent = this.Intent;
            string action = startupIntent.Action;
            string type = startupIntent.Type;
            intentAction = action;

            // main methods
            UnityContainerHelper.Ensure();

            // Forms must be initialised before any Xamarin.Forms page below is created.
            Xamarin.Forms.Forms.Init(this, bundle);

            App.DeviceInfo = getDeviceName();

            App.EnableBackButton = true;

            // Must come before the next line, which reaches the clipboard service through
            // Instance. Without it, Instance would still be null on the first creation.
            instance = this;


            Clipboard = (ClipboardManager)Instance.GetSystemService(ClipboardService);

            // Subscribes the SendMail and sendFile handlers once per creation of this activity.
            registerMessagingSendFile();

            // The first stored record decides the start. A non-blank PIN opens the PIN activity,
            // and any share is handled later in OnActivityResult (code 3). Otherwise the login
            // page is set now and the share is handled right away. With no stored record at all,
            // OnCreate sets no page.
            var app = App.Database.GetFirstItem();
            if (app != null)
            {
                if (App.Database.Count() > 0 && !string.IsNullOrWhiteSpace(app.PIN))
                {
                    ShowRequestPINPage();
                }
                else
                {
                    Xamarin.Forms.Page page = App.GetLoginPage(this);
                    // A NavigationPage here is expected to have a FilePage as its current page.
                    // That page's Delegate becomes EventDelegate for menu and upload callbacks.
                    if (page.GetType() == typeof(NavigationPage))
                    {
                        this.EventDelegate = ((FilePage)((NavigationPage)page).CurrentPage).Delegate;
                    }
                    // handle intent if an Intent has been thrown
                    if (Intent.ActionSend.Equals(action) && type != null && ("" != type))
                    {
                        // Reached only for a send intent carrying a non-empty MIME type. Any other
                        // launch goes straight to setting the page.
                        handleFile(startupIntent);
                    }
                    else if (Intent.ActionSendMultiple.Equals(action) && type != null && ("" != type))
                    {
                        handleFileMultiple(startupIntent);
                    }
                    base.SetPage(page);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            // True by default on every restart. Branches that open another screen clear it, so
            // OnResume does not force CurrentPage back to FilePage.
            App.RefreshFileList = true;
            
            // A client disconnection takes precedence over the other checks. The flag is used
            // once, and LoginActivity opens only when App.Retype is false.
            if (IsClientDisconnected)
            {
                IsClientDisconnected = false;
                if (!App.Retype)
                {
                    App.RefreshFileList = false;
                    StartLoginActivity();
                }
            }
            else if (DontShowLogin)
            {
                // Since the flag was true to reach this branch, this sets it to false. This
                // restart is the skipped check, and the next restart runs the PIN check unless
                // something sets the flag again.
                DontShowLogin = !DontShowLogin;
                // With no file list fragment yet, the page is rebuilt. It becomes the login page
                // while isLogin is set, or otherwise a new FilePage whose delegate is bound to
                // BLManager.Instance.
                if (instanceFragment == null)
                {
                    Xamarin.Forms.Page page;

                    if (isLogin)
                    {
                        page = App.GetLoginPage(this);
                        App.NeedStopService = false;
                        App.RefreshFileList = false;
                        base.SetPage(page);

                    }
                    else
                    {
                        var fp = new FilePage(this);
                        this.EventDelegate = fp.Delegate;
                        this.EventDelegate.BLManager = fp.Delegate.BLManager = BLManager.Instance;
                        App.RefreshFileList = true;
                        App.CurrentPage = App.CurrentPageEnum.FilePage;
                        page = App.GetFilePage(fp);
                        base.SetPage(page);
                    }
                }
            }
            else
            {
                // Reached after OnPause cleared DontShowLogin, or after an earlier restart used up
                // the skip. The flag is reset first so the following restart skips the check
                // again.
                DontShowLogin = true;
                BLManager.Instance.IsDisconnected = false;
                var first = App.Database.GetFirstItem();
                // The PIN path is taken for a remembered login when no retype is pending, or when
                // a stored non-blank PIN differs from App.PIN. For example, after OnPause set
                // App.PIN to null, any stored PIN differs, so the PIN page opens.
                if (first != null
                    && ((!App.Retype && first.RememberMe > 0)
                    || (first.RememberMe > 0 && !string.IsNullOrWhiteSpace(first.PIN) && first.PIN != App.PIN)))
                {
                    // If we are already on the PIN page, the full login is opened instead of
                    // stacking a second PIN request; not logged in (the PIN asked at start),
                    // OnActivityResult(3) shows the login page instead.
                    if (App.CurrentPage != App.CurrentPageEnum.PinPage)
                    {
                        App.RefreshFileList = false;
                        ShowRequestPINPage();
                    }
                    else if (BLManager.Instance.IsLogged)
                    {
                        App.Retype = false;
                        App.RefreshFileList = false;
                        StartLoginActivity();
                    }
                }
                else if(BLManager.Instance.IsLogged)
                {
                    App.RefreshFileList = false;
                    App.NeedStopService = true;
                    StartLoginActivity();
                }
                
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            IsStopped = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Leaving any page except the PIN page with a remembered login forgets the in-memory
            // PIN and sets App.Retype. Clearing DontShowLogin makes the following OnRestart take
            // the checking branch.
            var first = App.Database.GetFirstItem();
             if (first != null)
            {
                if (first.RememberMe > 0 && App.CurrentPage != App.CurrentPageEnum.PinPage)
                {
                    App.Retype = true;
                    App.PIN = null;
                    DontShowLogin = false;
                }
            }
        }

        protected override void OnResume()
        {
            // Runs before base.OnResume so the page state is FilePage by the time the Forms resume
            // logic runs. OnRestart clears RefreshFileList on the branches that open other
            // screens.
            if (App.RefreshFileList)
            {
                App.CurrentPage = App.CurrentPageEnum.FilePage;
            }
            base.OnResume();
            if (App.CurrentPage == App.CurrentPageEnum.Settings)
            {
                // Sent with the string "Settings" as sender and "Refresh" as message. Only
                // subscribers registered for a string sender and that message receive it.
                MessagingCenter.Send("Settings", "Refresh");
            }
            if (App.CurrentPage == App.CurrentPageEnum.Dettagli)
            {
                MessagingCenter.Send("Dettagli", "Refresh");
            }
            if (App.CurrentPage == App.CurrentPageEnum.Condividi || App.CurrentPage == App.CurrentPageEnum.MySecureDrive || App.CurrentPage == App.CurrentPageEnum.Condivisioni)
            {
                App.EnableBackButton = true;
            }
            // Points Alert_Android at this activity after each resume.
            Alert_Android.CurrentContext = this;
        }
        #endregion
        #region Events
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Request codes are 0 for the file browser (Upload), 1 for the camera (CapturePicture)
            // and 3 for the PIN screen (ShowRequestPINPage). Any other code is ignored.
            switch (requestCode)
            {
                case 0:
                    {
                        DontShowLogin = true;
                    }
                    break;
                case 1:
                    {
                        DontShowLogin = true;
                        if (resultCode == Result.Ok)
                        {
                            if (EventDelegate != null)
                            {
                                // The camera app wrote the photo to CameraStatic._file through
                                // ExtraOutput. The whole file is read into memory and uploaded
                                // under the current FolderLevel with the Filename chosen in
                                // CapturePicture. A result other than Ok uploads nothing.
                                byte[] imageBytes = System.IO.File.ReadAllBytes(CameraStatic._file.Path);
                                EventDelegate.UploadClick(FolderLevel, Filename, imageBytes);
                            }
                        }
                        break;
                    }
                case 3:
                    {
                        // The original startup intent is re-read because the share is only
                        // processed after the PIN has been entered; once handled it is replaced
                        // (handleFile), so a later return from the PIN screen does not repeat it.
                        var startupIntent = this.Intent;
                        string action = startupIntent.Action;
                        string type = startupIntent.Type;
                        // Not logged in: a pending share is read first, then the login page is set
                        // inside this activity if no file page view exists.
                        if(BLManager.Instance.IsLogged == false)
                        { 
                            if (Intent.ActionSend.Equals(action) && type != null && ("" != type))
                            {
                                handleFile(startupIntent);
                            }
                            else if (Intent.ActionSendMultiple.Equals(action) && type != null && ("" != type))
                            {
                                handleFileMultiple(startupIntent);
                            }
                            if (FilePageView == null)
                            {
                                ShowLoginPage();
                            }
                            
                        }
                        else
                        {
                            DontShowLogin = true;
                            // Logged in, only a share handled on this return leads to the login.
                            App.IsIntent = false;
                            if (Intent.ActionSend.Equals(action) && type != null && ("" != type))
                            {
                                handleFile(startupIntent);
                            }
                            else if (Intent.ActionSendMultiple.Equals(action) && type != null && ("" != type))
                            {
                                handleFileMultiple(startupIntent);
                            }
                            if (App.IsIntent)
                            {
                                // With no file page view, the login page is set in place.
                                // Otherwise LoginActivity is started on top.
                                if (FilePageView == null)
                                {
                                    ShowLoginPage();
                                }
                                else
                                {
                                    StartLoginActivity();

                                }
                            }
                            

                        }
                    }
                    break;
            }
        }
        // Guards against a second back press while one is being handled. The finally block resets
        // it even if navigation throws.
        bool imBusy = false;
        public override void OnBackPressed()
        {
            if (!imBusy)
            {
                try
                {
                    imBusy = true;
                    // On the login page the default back behaviour applies. Elsewhere, back acts
                    // only when EnableBackButton is set and FolderLevel is not null; otherwise it
                    // does nothing.
                    if (isLogin)
                    {
                        base.OnBackPressed();
                    }
                    else if (App.EnableBackButton && FolderLevel != null) // è stato premuto il tasto indietro del device
                    {
                        if (EventDelegate != null)
                        {
                            EventDelegate.ActionBarComplete = true;
                        }
                        // Only a back press that reaches the file list itself leaves its folder or its filter.
                        var onFileList = App.CurrentPage == App.CurrentPageEnum.FilePage && FilePageRenderer.Page.Navigation.NavigationStack.Count <= 1;
                        if (FolderLevel != null && FolderLevel.Length > 0)
                        {
                            var newFolderLevel = String.Empty;
                            var splittedFolderLevel = FolderLevel.Split('/');
                            if (ShowAllFiles && onFileList)
                            {
                                // Drops the last segment of a level that ends in '/'. For
                                // "docs/reports/", Split gives ["docs","reports",""], the
                                // second-to-last part has length 7, and Substring(0, 13 - 7 - 1)
                                // yields "docs/".
                                newFolderLevel = FolderLevel.Substring(0, FolderLevel.Length - splittedFolderLevel[splittedFolderLevel.Length - 2].Length - 1);
                                FolderLevel = newFolderLevel;
                            }
                        }
                        Instance.InvalidateOptionsMenu(); // figlio fixa il menu. chiama onPrepareOptionsMenu
                        // On a filtered file list, back restores the full view and reloads the
                        // current folder instead of leaving the page.
                        if (!ShowAllFiles && onFileList)
                        {
                            ShowAllFiles = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                new GetItemList(instanceFragment, this, FilePageRenderer.Page).Execute(FolderLevel, "");
                            });
                        }
                        else
                        {
                            // Updates CurrentPage and the detail locks before the Forms back
                            // navigation runs.
                            navigationBack();
                            base.OnBackPressed();
                        }

                    }
                }
                finally
                {
                    imBusy = false;
                }
            }
          
        }

        // Maps the current page to the one a back step leads to. About, ChangePassword, Client and
        // Session return to Settings. The four pages opened from Dettagli return to Dettagli.
        // Everything else returns to FilePage with FromDetail cleared.
        private void navigationBack()
        {
            DetailPage.IsLocked = false;
            SharingPageDetail.IsLocked = false;
            if (App.CurrentPage == App.CurrentPageEnum.AboutPage || App.CurrentPage == App.CurrentPageEnum.ChangePassword)
            {
                App.CurrentPage = App.CurrentPageEnum.Settings;
            }
            else if (App.CurrentPage == App.CurrentPageEnum.SpostaFromDettagli ||
                        App.CurrentPage == App.CurrentPageEnum.InviaFileFromDettagli ||
                        App.CurrentPage == App.CurrentPageEnum.SecureVaultFromDettagli ||
                        App.CurrentPage == App.CurrentPageEnum.CondividiFromDettagli
            )
            {
                App.CurrentPage = App.CurrentPageEnum.Dettagli;
            }
            else if (App.CurrentPage == App.CurrentPageEnum.Client || App.CurrentPage == App.CurrentPageEnum.Session)
            {
                App.CurrentPage = App.CurrentPageEnum.Settings;
            }
            else
            {
                App.CurrentPage = App.CurrentPageEnum.FilePage;
                App.FromDetail = false;
            }
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            var _actionBar = this.ActionBar;
            // The menu is rebuilt on every call, which InvalidateOptionsMenu triggers. Pages other
            // than the file page end up with no items and an empty subtitle.
            menu.Clear();
            if (App.CurrentPage == App.CurrentPageEnum.FilePage)
            {
                MenuInflater.Inflate(Resource.Menu.actionbar_menu, menu);

                if (!operationsLoading)
                {
                    if (Instance.FileListAdapter != null && (Instance.FileListAdapter.FileListResult != null && Instance.FileListAdapter.FileListResult.last_commit != null))
                    {
                        // last_commit.date is read as seconds since the Unix epoch, e.g. 86400
                        // gives 2 January 1970. ToLocalTime treats this unspecified-kind value as
                        // UTC before converting it.
                        var lastCommitDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                        lastCommitDate = lastCommitDate.AddSeconds(FileListAdapter.FileListResult.last_commit.date);
                        lastCommitDate = lastCommitDate.ToLocalTime();
                        _actionBar.Subtitle = "Ultima modifica: " + lastCommitDate.ToShortDateString();
                    }
                }
                else
                {
                    _actionBar.SetSubtitle(Resource.String.label_sync_in_progress);
                }
                var itemSearch = menu.FindItem(Resource.Id.action_search);
                var itemShowAll = menu.FindItem(Resource.Id.action_ShowAll);
                if (ShowAllFiles)
                {
                    itemShowAll.SetTitle(Resource.String.action_file_home);
                    _actionBar.SetTitle(Resource.String.label_title_mysecuredrive);
                }
                else
                {
                    itemShowAll.SetTitle(Resource.String.action_file_view);
                    _actionBar.SetTitle(Resource.String.action_file_home);
                }


                // While ActionBarComplete is false (the MySecureDrive and Settings items clear
                // it), both ShowAll and search are hidden.
                if (EventDelegate != null && !EventDelegate.ActionBarComplete)
                {
                    itemShowAll.SetVisible(false);
                    itemSearch.SetVisible(false);
                }
                else
                {
                    itemShowAll.SetVisible(true);
                }

                if (ShowAllFiles)
                {
                    // At the root (null or empty level) search is hidden. In a subfolder the
                    // search view is shown and its search, close and text listeners are wired to
                    // this activity.
                    if (FolderLevel == "" || FolderLevel == null) // cartella principale
                    {
                        itemSearch.SetVisible(false);
                        itemShowAll.SetVisible(true);
                    }
                    else
                    {
                        itemSearch.SetVisible(true);
                        searchView = (SearchView)itemSearch.ActionView;
                        searchView.SetQueryHint("Cerca...");
                        searchView.SetOnSearchClickListener(this);
                        searchView.SetOnCloseListener(this);
                        searchView.SetOnQueryTextListener(this);
                    }
                }
                else
                {
                    itemSearch.SetVisible(false);
                    itemShowAll.SetVisible(true);
                }
            }
            else {
                _actionBar.Subtitle = "";
            }

            return base.OnCreateOptionsMenu(menu);

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Menu items are handled only once a page delegate exists. Otherwise just the base
            // handler runs.
            if (EventDelegate != null)
            {
                Instance.InvalidateOptionsMenu(); // figlio fixa il menu. chiama onPrepareOptionsMenu
                switch (item.ItemId)
                {
                    
                    case Resource.Id.action_MySecureDrive:
                        {
                            EventDelegate.ActionBarComplete = false;
                            App.CurrentPage = App.CurrentPageEnum.MySecureDrive;
                            var lastCommitDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                            // Before a file list with a last commit has loaded, the date stays at
                            // the epoch.
                            if (FileListAdapter?.FileListResult?.last_commit != null)
                                lastCommitDate = lastCommitDate.AddSeconds(FileListAdapter.FileListResult.last_commit.date);
                            EventDelegate.MySecureDriveClick(lastCommitDate.ToLocalTime());
                        }
                        break;
                    case Resource.Id.action_Settings:
                        {
                            EventDelegate.ActionBarComplete = false;
                            App.CurrentPage = App.CurrentPageEnum.Settings;
                            EventDelegate.SettingsClick();
                        }
                        break;
                    case Resource.Id.action_ShowAll:
                        {
                            // Flips the view. The item title then names the view it switches to
                            // next, and the current folder is reloaded.
                            ShowAllFiles = !ShowAllFiles;
                            if (ShowAllFiles)
                            {
                                item.SetTitle(Resource.String.action_file_home);
                            }
                            else
                            {
                                item.SetTitle(Resource.String.action_file_view);
                            }
                            new GetItemList(instanceFragment, this, FilePageRenderer.Page).Execute(FolderLevel, "");
                        }
                        break;
                    // Any other item id is treated as a step back. It restores the action bar
                    // items and moves CurrentPage through navigationBack.
                    default:
                        {

                            EventDelegate.ActionBarComplete = true;
                            if (ShowAllFiles)
                            {
                                item.SetTitle(Resource.String.action_file_home);
                            }
                            else
                            {
                                item.SetTitle(Resource.String.action_file_view);
                            }
                            navigationBack();
                        }
                        break;

                }
            }
            return base.OnOptionsItemSelected(item);

        }

        public string getDeviceName()
        {
            string manufacturer = Android.OS.Build.Manufacturer;
            string model = Android.OS.Build.Model;
            // Avoids repeating the maker. Manufacturer "acme" with model "acme X1" returns "acme
            // X1", while model "X1" returns "ACME X1". The comparison is case-sensitive.
            if (model.StartsWith(manufacturer))
            {
                return model;
            }
            else
            {
                return manufacturer.ToUpper() + " " + model;
            }
        }

        // Copies the whole file into memory in 1024-byte chunks. Any exception leaves buf null, so
        // callers can receive a null byte array.
        private byte[] WriteByte(string realPath)
        {
            Java.IO.ByteArrayOutputStream byteArrayOutputStream = new Java.IO.ByteArrayOutputStream();
            Java.IO.FileInputStream fileInputStream;
            byte[] buf = null;
            try
            {
                fileInputStream =
                   new Java.IO.FileInputStream(new Java.IO.File(realPath));
                byte[] bbuf = new byte[1024];
                int len;
                while ((len = fileInputStream.Read(bbuf)) != -1)
                {
                    byteArrayOutputStream.Write(bbuf, 0, len);
                }
                buf = byteArrayOutputStream.ToByteArray();
            }
            catch (Exception)
            {
            }
            return buf;
        }

        /// <summary>
        /// Creates the pair [filename, document as byte[]]
        /// </summary>
        private KeyValuePair<string, byte[]> createPair(Android.Net.Uri imageUri)
        {
            // The pair's name is the text after the last '/' of the resolved path, and its bytes
            // come from WriteByte. A failed read therefore gives a named pair with null bytes.
            string realPath = this.getRealPathFromURI(this, imageUri);
            byte[] documentToUpload = WriteByte(realPath);
            string[] splittedPath = realPath.Split('/');
            return new KeyValuePair<string, byte[]>(splittedPath[splittedPath.Length - 1], documentToUpload);
        }


        // Returns true when the path is the app's data directory or lies under it, and for a null
        // or empty path (an item with no readable path), so that item is skipped.
        private bool isAppPrivatePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }
            try
            {
                // Canonical paths resolve symbolic links and ".." parts before comparing.
                // Appending "/" to the prefix stops a sibling directory whose name merely starts
                // with the data directory's name from matching.
                string canonical = new Java.IO.File(path).CanonicalPath;
                string dataDir = new Java.IO.File(this.ApplicationInfo.DataDir).CanonicalPath;
                return canonical == dataDir || canonical.StartsWith(dataDir + "/");
            }
            catch (Exception)
            {
                return true;
            }
        }

        private void handleFile(Intent intent)
        {
            App.IsIntent = true;
            // The share is handled once: a later return from the PIN screen finds none.
            Intent = new Intent(this, typeof(MainActivity));
            // Reads the single ExtraStream item. An item whose path is empty or inside the app's
            // data directory is skipped, and then neither FilesToUpload nor the messaging handlers
            // are set.
            Android.Net.Uri imageUri = intent.GetParcelableExtra(Intent.ExtraStream) as Android.Net.Uri;
            var listFiles = new List<KeyValuePair<string, byte[]>>();
            if (imageUri != null && !isAppPrivatePath(this.getRealPathFromURI(this, imageUri)))
            {
                KeyValuePair<string, byte[]> filePair = this.createPair(imageUri);
                listFiles.Add(filePair);
                App.FilesToUpload = listFiles;
                this.registerMessagingFolder();
            }
        }

        private void handleFileMultiple(Intent intent)
        {
            App.IsIntent = true;
            Intent = new Intent(this, typeof(MainActivity));
            // Every listed item is filtered like the single case. Unlike handleFile, FilesToUpload
            // is assigned and the handlers registered even when every item was skipped, leaving an
            // empty list.
            IList lstImageUri = intent.GetParcelableArrayListExtra(Intent.ExtraStream);
            var listFiles = new List<KeyValuePair<string, byte[]>>();
            if (lstImageUri != null)
            {
                foreach (Android.Net.Uri imageUri in lstImageUri)
                {
                    if (imageUri == null || isAppPrivatePath(this.getRealPathFromURI(this, imageUri)))
                    {
                        continue;
                    }
                    KeyValuePair<string, byte[]> filePair = this.createPair(imageUri);
                    listFiles.Add(filePair);
                }
                App.FilesToUpload = listFiles;
                this.registerMessagingFolder();
            }
        }

        private void registerMessagingFolder()
        {
            var activity = MainActivity.Instance;
            // The "StartOperation" and "StopOperation" messages from BackgroundService drive the
            // sync subtitle and reload the list. Errors inside the handlers are swallowed.
            // Unsubscribing first keeps one handler each, however many shares are handled.
            MessagingCenter.Unsubscribe<BackgroundService>(this, "StartOperation");
            MessagingCenter.Subscribe<BackgroundService>(this, "StartOperation", (BackgroundService bo) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // This handler works through the activity captured at registration, while
                        // the StopOperation handler uses this.
                        activity.operationsLoading = true;
                        activity.ActionBar.SetSubtitle(Resource.String.label_sync_in_progress);

                        if (activity.EventDelegate.BLManager == null)
                        {
                            activity.EventDelegate.BLManager = BLManager.Instance;
                        }
                        // A list is fetched here only if no adapter exists yet. StopOperation
                        // reloads the current folder in every case.
                        if (activity.FileListAdapter == null)
                        {
                            new GetItemList(instanceFragment, this, FilePageRenderer.Page).Execute(FolderLevel, "");
                        }
                    }
                    catch (Exception) { }
                });
            }, null);
            
            MessagingCenter.Unsubscribe<BackgroundService>(this, "StopOperation");
            MessagingCenter.Subscribe<BackgroundService>(this, "StopOperation", (BackgroundService bo) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        operationsLoading = false;
                        if (EventDelegate.BLManager == null)
                        {
                            EventDelegate.BLManager = BLManager.Instance;
                        }
                        new GetItemList(instanceFragment, this, FilePageRenderer.Page).Execute(FolderLevel, "");
                    }
                    catch (Exception) { }
                });
            }, null);
        }

        private void registerMessagingSendFile()
        {
            // A SendMail message from a DetailPage goes to SendMailActionSend(DetailPage), which
            // checks the permission first.
            MessagingCenter.Subscribe<DetailPage>(this, "SendMail", SendMailActionSend);
            MessagingCenter.Subscribe<File>(this, "sendFile", (File itemFile) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var intent = new Intent(Intent.ActionView);
                    var type = "";
                    // The file is looked up in public Downloads by itemFile.fileName, while the
                    // MIME type comes from the extension of itemFile.key. For example, a key
                    // ending in ".PDF" gives "pdf" for the lookup. A key without an extension
                    // opens nothing, and a failed start shows a toast.
                    Android.Net.Uri url = Android.Net.Uri.FromFile(new Java.IO.File(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads), itemFile.fileName));
                    var extension = System.IO.Path.GetExtension(itemFile.key);
                    if (extension.Length > 0)
                    {
                        type = extension.Remove(0, 1).ToLower();
                        string mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(type);
                        intent.SetDataAndType(url, mimeType);
                        try
                        {
                            this.StartActivity(intent);
                        }
                        catch (Exception)
                        {
                            Toast.MakeText(this, "Nessuna applicazione disponibile per visualizzare il File", ToastLength.Short).Show();
                        }
                    }
                });
            }, null);
        }

        private string getRealPathFromURI(Context _context, Android.Net.Uri contentUri)
        {
            string path = string.Empty;
            string[] projection = { MediaStore.MediaColumns.Data };
            ContentResolver resolver = _context.ContentResolver;
            if (contentUri != null && ContentResolver.SchemeContent.Equals(contentUri.Scheme))
            {
                var cursor = resolver.Query(contentUri, projection, null, null, null);
                if (cursor != null && cursor.Count > 0)
                {
                    cursor.MoveToFirst();

                    int column_data = cursor.GetColumnIndex(MediaStore.MediaColumns.Data);
                    if (column_data >= 0)
                        path = cursor.GetString(column_data);
                    cursor.Close();
                }
            }
            else
                path = contentUri.Path;
            return path;
        }
        #endregion
        #region Interfaces
        public void StartLoginActivity()
        {
            // Started without a result code, so returning from it does not reach OnActivityResult.
            Intent nextActivity = new Intent(this, typeof(LoginActivity));
            this.StartActivity(nextActivity);
        }

        public void ShowFilePage(FilePage fp)
        {
            isLogin = false;
            // Binding with AutoCreate starts BackgroundService if needed. OnServiceConnected later
            // stores its binder.
            Intent myServiceIntent = new Intent(this, typeof(BackgroundService));
            this.BindService(myServiceIntent, this, Bind.AutoCreate);
            this.EventDelegate = fp.Delegate;
            Alert_Android.CurrentContext = this;
            base.SetPage(App.GetFilePage(fp));
        }

        public void ShowFolderPage(FolderPage fp)
        {
            isLogin = false;
            Intent myServiceIntent = new Intent(this, typeof(BackgroundService));
            this.BindService(myServiceIntent, this, Bind.AutoCreate);
            this.EventDelegate = fp.Delegate;
            Alert_Android.CurrentContext = this;
            base.SetPage(App.GetFolderPage(fp));
        }

        public void ShowLoginPage()
        {
            // Marks the login state that OnBackPressed and OnRestart check. The delegate is taken
            // from the page the same way as in OnCreate.
            isLogin = true;
            Alert_Android.CurrentContext = this;
            Xamarin.Forms.Page page = App.GetLoginPage(this);
            if (page.GetType() == typeof(NavigationPage))
            {
                this.EventDelegate = ((FilePage)((NavigationPage)page).CurrentPage).Delegate;
            }
            base.SetPage(page);

        }

        public void ShowBrowserFilePage()
        {
            // Upload runs only after the permission helper confirms write access to external
            // storage.
            DependencyService.Get<ICheckForPermission>().CheckAndExecute(Upload, PermissionTaskEnum.WriteFileExternalStorage);      
        }
        void Upload()
        {
            Intent nextActivity = new Intent(this, typeof(BrowserFileActivity));
            // Request code 0 makes OnActivityResult set DontShowLogin, so returning from the
            // browser skips the PIN check.
            this.StartActivityForResult(nextActivity, 0);
        }

        /// <summary>
        /// Shows the request PIN page
        /// </summary>
        public void ShowRequestPINPage()
        {
            var activity = new Intent(this, typeof(RequestPINActivity));
            // Request code 3 sends the result to the OnActivityResult branch that handles pending
            // shares and the login.
            this.StartActivityForResult(activity, 3);
        }

        public void ShowSetPINPage()
        {
            var activity = new Intent(this, typeof(SetPINActivity));
            // The "activity" extra tells SetPINActivity which activity opened it. No result is
            // expected.
            activity.PutExtra("activity", "MainActivity");
            this.StartActivity(activity);
        }

        public bool OnQueryTextChange(string query)
        {
            if (EventDelegate != null)
            {
                // When collapse is set, exactly one text change is ignored and the flag is
                // cleared. Returning true tells SearchView the change was handled.
                if (!collapse)
                {
                    makeQuery(query);
                }
                else
                {
                    collapse = false;
                }
            }
                return true;
            
        }
        // The search runs on a worker thread, and the empty-view update is sent back to the UI
        // thread after the rows found.
        private async void makeQuery(string query)
        {
            await Task.Run(async () =>
            {
                // Filters through FileListAdapter, which must already exist when a query arrives.
                await this.FileListAdapter.Search(query);
                Device.BeginInvokeOnMainThread(() =>
                {
                    setVisibilityEmptyView(Resource.String.list_file_empty);
                });
            });
        }
        public bool OnQueryTextSubmit(string query)
        {
            if(EventDelegate != null)
            {
                makeQuery(query);
            }
                       
            return true;
        }

        public bool OnClose()
        {
            // Closing the search reloads the unfiltered current folder. Returning false lets
            // SearchView clear and collapse itself as usual.
            new GetItemList(instanceFragment, this, FilePageRenderer.Page).Execute(FolderLevel, "");
            return false;

        }

        public void OnClick(Android.Views.View v)
        {
            // Wired as the search click listener, so opening the search hides the download path
            // bar.
            instanceFragment.View.FindViewById<LinearLayout>(Resource.Id.info_download_path_search_layout).Visibility = ViewStates.Gone;
        }

        public void setVisibilityEmptyView(int emptyView)
        {
            instanceFragment.txtView.SetText(emptyView);
            // The threshold depends on the view. With ShowAllFiles, the empty text shows for 0 or
            // 1 rows, e.g. a count of 1 shows it and 2 hides it. Otherwise it shows only for 0
            // rows.
            int numberLinesToShow = 0;
            if (ShowAllFiles)
            {
                numberLinesToShow = 1;
            }
            else
            {
                if (ShowAllFiles && FolderLevel != "")
                {
                    numberLinesToShow = 0;
                }
            }
            if (FileListAdapter.Count <= numberLinesToShow)
            {
                instanceFragment.txtView.Visibility = ViewStates.Visible; // non ci sono file da mostrare. Mostra il TxtView
            }
            else
            {
                instanceFragment.txtView.Visibility = ViewStates.Gone; 
            }
               
            
        }
        
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // The binder from BackgroundService is stored for other code to reach the service.
            myServiceBinder = (MyServiceBinder)service;

        }

        public void OnServiceDisconnected(ComponentName name)
        {

        }

        public void TakePhoto()
        {
            // CapturePicture runs only after the permission helper confirms read access to
            // external storage.
            DependencyService.Get<ICheckForPermission>().CheckAndExecute(CapturePicture, PermissionTaskEnum.ReadFileExternalStorage);
            
        }

        private void CapturePicture()
        {
            // Ends any selection mode on the list before the camera opens.
            if (FileListAdapter != null)
                FileListAdapter.ActionModeFinish();

            Intent intent = new Intent(MediaStore.ActionImageCapture);
            // Nothing happens when no installed app can handle image capture.
            if (intent.ResolveActivity(PackageManager) != null)
            {
                try
                {
                    // The name has minute resolution, so a second photo within the same minute
                    // reuses it. The old file is deleted first, so the new photo replaces it.
                    Filename = "MyPhoto_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".jpg";
                    CameraStatic._file = new Java.IO.File(CameraStatic._dir, Filename);
                    if (CameraStatic._file.Exists())
                    {
                        CameraStatic._file.Delete();
                    }
                    else
                        CameraStatic._file.ParentFile.Mkdirs();
                    // A FileProvider content URI lets the camera app write into this app's file.
                    // Result code 1 leads OnActivityResult to upload it. Any exception here is
                    // swallowed and no camera is started.
                    var fileURI = FileProvider.GetUriForFile(this, FileProviderAuthority, CameraStatic._file);
                    intent.PutExtra(MediaStore.ExtraOutput, fileURI);
                    this.StartActivityForResult(intent, 1);
                    DontShowLogin = true;
                }
                catch (Exception)
                {
                }

            }

        }

        public void SendMailActionSend(DetailPage p)
        {
            // The name is stored before the permission check because the parameterless overload,
            // run after the check, takes no arguments.
            CompleteFileName = p.CompleteFileName;
            DependencyService.Get<ICheckForPermission>().CheckAndExecute(SendMailActionSend, PermissionTaskEnum.WriteFileExternalStorage);
        }

        public void SendMailActionSend()
        {
            Intent email = new Intent(Intent.ActionSend);
            email.PutExtra(Intent.ExtraSubject, "Invio da SecureDrive");
            email.PutExtra(Intent.ExtraText, "");

            var downpath = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).Path;
            var name = CompleteFileName;
            // Only the part after the last '/' is used, e.g. "docs/a.pdf" becomes "a.pdf", looked
            // up in public Downloads.
            if (CompleteFileName.IndexOf("/") > 0)
            {
                name = CompleteFileName.Substring(CompleteFileName.LastIndexOf("/") + 1);
            }

            var f = new System.IO.FileInfo(System.IO.Path.Combine(downpath, name));
            // If the file is missing, an error dialog is shown and no e-mail intent is sent.
            if (!f.Exists)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Instance);
                    alert.SetTitle("Errore");
                    alert.SetMessage("File non trovato");
                    alert.SetNegativeButton("Cancel", (senderAlert, args) =>
                       {

                       });
                    alert.Show();
                });
                return;
            }

             Java.IO.File newFile = new Java.IO.File(downpath, name);

            // The attachment goes out as a FileProvider content URI. The MIME type comes from the
            // extension, which FileInfo.Extension returns with its leading dot.
            var contentUri = FileProvider.GetUriForFile(this, FileProviderAuthority, newFile);
            
            email.PutExtra(Android.Content.Intent.ExtraStream, contentUri);
            string mimeType = MimeTypeMap.MimeTypeMap.GetMimeType(f.Extension);
            email.SetType(mimeType);
            Device.BeginInvokeOnMainThread(() =>
            {
                Instance.StartActivity(Intent.CreateChooser(email, "Invia file"));
            });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Any granted entry runs the pending lastAction. A null result, an empty result or all
            // denials lead to a dialog offering to open this app's settings page through a
            // "package:" URI.
            if (grantResults != null && grantResults.Contains(Permission.Granted))
            {
                lastAction?.Invoke();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Instance);
                    alert.SetTitle("Attenzione");
                    alert.SetMessage("Per continuare è necessario concedere l'autorizzazione \"Archiviazione\". Premi ok per aprire le impostazioni");
                    alert.SetNegativeButton("Annulla", (senderAlert, args) =>
                    {

                    });
                    alert.SetPositiveButton("Ok", (senderAlert, args) =>
                    {
                        this.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
                    });
                    alert.Show();
                });
            }
        }
        #endregion

    }
}
