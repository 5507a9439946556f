/*
 * Renders FilePage on Android by hosting one native view, kept on MainActivity.FilePageView, and
 * keeps the file list in step with outside events. When the element is set, the renderer
 * subscribes to background operation messages, sharing changes and a send-mail request. Each of
 * these either toggles MainActivity.operationsLoading and reloads the current fragment's list, or
 * starts a GetItemList directly. Back stack changes also reload the list, so pushing or popping a
 * folder level shows that level. Page is static, so GetItemList and the fragment can reach the
 * current page for popups and alerts.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Java.IO;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using SecureDrive.Model.FileList;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SecureDrive.FilePage), typeof(SecureDrive.Droid.FilePageRenderer))]
namespace SecureDrive.Droid
{
    public class FilePageRenderer : PageRenderer
    {
        /// <summary>
        /// Delegate of the current FilePage, used to pop the page after an operation started from a
        /// multi-file send intent ends.
        /// </summary>
        private IFileCellDelegate EventDelegate;

        public static FilePage Page { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            App.CurrentPage = App.CurrentPageEnum.FilePage;

            var mainActivity = Context as MainActivity;

            // While an operation runs, operationsLoading makes GetItemList show the in-progress
            // subtitle instead of the last-change date.
            MessagingCenter.Subscribe<BackgroundService>(this, "StartOperation", (bo) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    mainActivity.operationsLoading = true;
                    reloadDataAfterOperation(mainActivity);
                });
            });

            MessagingCenter.Subscribe<BackgroundService>(this, "StopOperation", (bo) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    mainActivity.operationsLoading = false;
                    // When the app was opened with a multi-file send intent, the page is popped
                    // once the operation ends, whether it succeeded or failed.
                    if (Intent.ActionSendMultiple.Equals(MainActivity.Instance.intentAction))
                    {
                        EventDelegate.PopAsync();
                    }
                    reloadDataAfterOperation(mainActivity);
                });
            });

            MessagingCenter.Subscribe<BackgroundService>(this, "ExceptionOperation", (bo) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Page.DisplayAlert("Errore", "Non è stato possibile completare l'operazione in corso. Riprovare", "OK");
                    mainActivity.operationsLoading = false;
                    if (Intent.ActionSendMultiple.Equals(MainActivity.Instance.intentAction))
                    {
                        EventDelegate.PopAsync();
                    }
                    reloadDataAfterOperation(mainActivity);
                });
            });

            // A sharing change from either sharing page reloads the list.
            MessagingCenter.Subscribe<SharingPageUpdate>(this, "CancelSharing", (cs) =>
            {
                updateVisibility(mainActivity);
            });

            MessagingCenter.Subscribe<SharingPageDetail>(this, "CancelSharing", (cs) =>
            {
                updateVisibility(mainActivity);
            });

            MessagingCenter.Subscribe<SharingPageDetail>(this, "RenewSharing", (cs) =>
            {
                updateVisibility(mainActivity);
            });

            // Attaches each file in p.listFile, found by joining its key to the public Downloads
            // folder, to one send intent. The return inside the loop leaves the whole handler, so
            // a single missing file shows an error and no intent is sent. The dialog and the
            // chooser are posted to the main thread because the handler may run on another one.
            MessagingCenter.Subscribe<FileCellDelegate>(this, "SendMail", (p =>
            {
                Intent email = new Intent(Android.Content.Intent.ActionSendMultiple);
                email.PutExtra(Intent.ExtraSubject, "Invio da SecureDrive");
                email.PutExtra(Intent.ExtraText, "");

                var generalPathDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;
                List<IParcelable> listFile = new List<IParcelable>();

                foreach (var item in p.listFile)
                {
                    var checkFile = (new System.IO.FileInfo(System.IO.Path.Combine(generalPathDirectory, item.key))).Exists;

                    if (!checkFile)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.Instance);

                            dialog.SetTitle("Errore");
                            dialog.SetMessage("File non trovato");

                            dialog.SetNegativeButton("Cancel", delegate
                            {

                            });

                            dialog.Show();
                        });
                        return;
                    }

                    Java.IO.File file = new Java.IO.File(generalPathDirectory, item.key);
                    listFile.Add(Android.Net.Uri.FromFile(file));
                }
                email.SetType("plain/text");
                email.PutParcelableArrayListExtra(Intent.ExtraStream, listFile);

                Device.BeginInvokeOnMainThread(() =>
                {
                    MainActivity.Instance.StartActivity(Intent.CreateChooser(email, "Invia file"));
                });
            }));

            mainActivity.DontShowLogin = false;

            Page = e.NewElement as FilePage;

            EventDelegate = Page.Delegate;

            // Removing first keeps this renderer, when its element changes, from adding the handler
            // twice; detach removes it.
            mainActivity.FragmentManager.BackStackChanged -= FragmentManager_BackStackChanged;
            mainActivity.FragmentManager.BackStackChanged += FragmentManager_BackStackChanged;

            // The view is inflated once and then reused by every renderer for the page.
            if (mainActivity.FilePageView == null)
            {
                mainActivity.FilePageView = mainActivity.LayoutInflater.Inflate(Resource.Layout.FilePage, this, false);
            }

            // A view has one parent only: an earlier renderer still holding it gives it up first.
            (mainActivity.FilePageView.Parent as ViewGroup)?.RemoveView(mainActivity.FilePageView);
            AddView(mainActivity.FilePageView);

            // The Pictures/SecureDrive folder is created only when some app can take a photo.
            if (IsThereAnAppToTakePictures() == true)
            {
                CreateDirectoryForPictures();
            }
        }

        /// <summary>
        /// Every subscription and the back stack handler are removed here, so a renderer created
        /// again is the only one to handle them.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            MessagingCenter.Unsubscribe<BackgroundService>(this, "StartOperation");
            MessagingCenter.Unsubscribe<BackgroundService>(this, "StopOperation");
            MessagingCenter.Unsubscribe<BackgroundService>(this, "ExceptionOperation");
            MessagingCenter.Unsubscribe<SharingPageUpdate>(this, "CancelSharing");
            MessagingCenter.Unsubscribe<SharingPageDetail>(this, "CancelSharing");
            MessagingCenter.Unsubscribe<SharingPageDetail>(this, "RenewSharing");
            MessagingCenter.Unsubscribe<FileCellDelegate>(this, "SendMail");
            (Context as MainActivity).FragmentManager.BackStackChanged -= FragmentManager_BackStackChanged;
        }

        /// <summary>
        /// Goes through FilterFileFolderLevel, so no load starts while another one is running.
        /// </summary>
        void reloadDataAfterOperation(MainActivity mainActivity)
        {
            App.CurrentPage = App.CurrentPageEnum.FilePage;
            mainActivity.instanceFragment.FilterFileFolderLevel();
        }

        /// <summary>
        /// Unlike reloadDataAfterOperation, this starts a GetItemList without checking
        /// GetItemList.IsLocked, and it also clears operationsLoading.
        /// </summary>
        void updateVisibility(MainActivity mainActivity)
        {
            App.CurrentPage = App.CurrentPageEnum.FilePage;
            Device.BeginInvokeOnMainThread(() =>
            {
                mainActivity.operationsLoading = false;
                new GetItemList(MainActivity.Instance.instanceFragment, MainActivity.Instance, Page).Execute(MainActivity.Instance.FolderLevel, "");
            });
        }

        /// <summary>
        /// FilterFileFolderLevel re-resolves instanceFragment from contentFrame, so the reload
        /// targets the fragment that is on top after the push or pop.
        /// </summary>
        void FragmentManager_BackStackChanged(object sender, EventArgs e)
        {
            MainActivity.Instance.instanceFragment.FilterFileFolderLevel();
        }

        /// <summary>
        /// Sizes the hosted view to exactly this renderer's bounds. For example, with l at 0 and r
        /// at 1080 the width spec is exactly 1080, and the view is laid out from the renderer's own
        /// origin.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            int width = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int height = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            MainActivity.Instance.FilePageView.Measure(width, height);

            MainActivity.Instance.FilePageView.Layout(0, 0, r - l, b - t);
        }

        /// <summary>
        /// Keeps the folder in CameraStatic._dir; Mkdirs also creates any missing parent folders.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            CameraStatic._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "SecureDrive");
            if (!CameraStatic._dir.Exists())
            {
                CameraStatic._dir.Mkdirs();
            }
        }

        /// <summary>
        /// True when at least one activity handles the image capture intent; MatchDefaultOnly
        /// limits the query to activities that accept the default category.
        /// </summary>
        bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            IList<ResolveInfo> availableActivities = MainActivity.Instance.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }
    }
}
