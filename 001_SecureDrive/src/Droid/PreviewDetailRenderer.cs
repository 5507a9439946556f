/*
 * Builds the native detail panel for a file preview by inflating the Preview_Detail layout and
 * choosing what to show from the element. An image with a cached copy at FilesDir/ItemKey is
 * decoded and displayed. An image without a cached copy shows an icon, a label and an underlined
 * link that downloads the file in the background, saves it to that same path and then displays it.
 * Items that are not images show an icon and a label in a body 125 dp high. A "Refresh" message
 * rebuilds the whole panel from the original event arguments. OnDetachedFromWindow unsubscribes
 * from that message and releases the cached bitmap. The imBusy flag is shared by the image
 * download and the PDF download.
 */
using System;
using Android.Content;
using System.IO;
using SecureDrive.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Net;
using Android.Graphics;
using Java.IO;
using Android.Text;
using Android.Text.Style;
using Java.Lang;
using System.Threading.Tasks;
using SecureDrive.BL.Manager;
using SecureDrive.Api.Interfaces;
using SecureDrive.BL.Interfaces;
using Android.App;
using System.IO.IsolatedStorage;
using Android.Views;
using Android.Util;
using Android.Widget;

[assembly: ExportRenderer(typeof(SecureDrive.PreviewDetail), typeof(PreviewDetailRenderer))]
namespace SecureDrive.Droid
{
    /// <summary>
    /// Replaces the shared PreviewDetail element with an inflated Android view.
    /// </summary>
    public class PreviewDetailRenderer : ViewRenderer<PreviewDetail, Android.Views.View>
    {
        /// <summary>
        /// Image view of the current inflated layout. It is replaced on each rebuild and cleared on
        /// detach.
        /// </summary>
        private ImageView detailImage;
        /// <summary>
        /// Holds the bitmap decoded from an already cached file, so that detaching can clear it
        /// from the view and dispose it.
        /// </summary>
        private Bitmap myBitmap;
        /// <summary>
        /// Set when a download starts and cleared only when it fails, so each renderer runs at most
        /// one download at a time and none after one succeeded.
        /// </summary>
        bool imBusy;

        /// <summary>
        /// Android Layout Inflater Documentation: https://developer.xamarin.com/api/type/Android.Views.LayoutInflater/
        /// Android Layout Inflater Concepts: https://developer.xamarin.com/guides/android/user_interface/creating_and_using_layouts/
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<PreviewDetail> e)
        {
            base.OnElementChanged(e);

            // The first attach builds the panel right away; later rebuilds come only from the
            // "Refresh" message.
            elementChanged(e);

            // Aggiorno il detailImage se si cambia e si ha la xml aperta
            // Keyed by this renderer, and removed first so an element change does not add it twice.
            MessagingCenter.Unsubscribe<string>(this, "Refresh");
            MessagingCenter.Subscribe<string>(this, "Refresh", (string p) =>
            {
                // The rebuild inflates and replaces views, so it is marshalled to the main thread
                // whatever thread sent the message.
                Device.BeginInvokeOnMainThread(() =>
                {                    
                    App.EnableBackButton = true;
                    // Reuses the event arguments captured at the first attach, so the rebuild
                    // shows the same element.
                    elementChanged(e);                    
                });
            });
        }

        private void elementChanged(ElementChangedEventArgs<PreviewDetail> e)
        {
            // Only a first attach to a live element builds the panel; a replaced or cleared
            // element leaves the native view unchanged.
            if (e.OldElement != null || Element == null) return;


            // A fresh layout is inflated on every build, and SetNativeControl swaps it in at the
            // end.
            Android.Views.View view = ((LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.Preview_Detail, null, false);
            detailImage = view.FindViewById<ImageView>(Resource.Id.img);
            ImageView footerSpazio = view.FindViewById<ImageView>(Resource.Id.footerGiu);
            TextView detailNotAvailable = view.FindViewById<TextView>(Resource.Id.detail_not_available);
            Android.Widget.RelativeLayout bodyDettaglio = view.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.bodyDettaglio);
            TextView labelDetail = view.FindViewById<TextView>(Resource.Id.labelDetail);
            ImageView iconDetail = view.FindViewById<ImageView>(Resource.Id.iconDetail);
            Android.Widget.ProgressBar progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBarRemove);
            Android.Widget.Button buttonPreview = view.FindViewById<Android.Widget.Button>(Resource.Id.seePreview);
            
            if (e.NewElement.IsImage)
            {
                // The cache path is FilesDir joined with ItemKey. SaveImage writes the download to
                // this same path, so a later rebuild finds it.
                var imgFile = new Java.IO.File(Context.FilesDir, e.NewElement.ItemKey);
                if (imgFile.Exists())
                {
                    // Decodes the whole cached file into one bitmap kept in myBitmap until detach.
                    this.myBitmap = BitmapFactory.DecodeFile(imgFile.AbsolutePath, new BitmapFactory.Options
                    {
                        InScaled = true
                    });

                    detailImage.SetImageBitmap(this.myBitmap);
                    detailImage.Visibility = ViewStates.Visible;
                    detailNotAvailable.Visibility = ViewStates.Gone;
                    footerSpazio.Visibility = ViewStates.Visible;
                    iconDetail.Visibility = ViewStates.Gone;
                    labelDetail.Visibility = ViewStates.Gone;
                }
                else
                {
                    // With no cached copy, the icon and label stand in for the image, and the link
                    // offers the download.
                    iconDetail.SetImageResource(e.NewElement.AndroidImageResourceID);
                    labelDetail.Text = e.NewElement.Label;
                    labelDetail.BringToFront();
                    iconDetail.Visibility = ViewStates.Visible;
                    labelDetail.Visibility = ViewStates.Visible;
                    detailImage.Visibility = ViewStates.Gone;

                    var underlinedText = new SpannableString("Scarica e mostra Anteprima");
                    // The underline spans the whole text, from 0 to its length.
                    underlinedText.SetSpan(new UnderlineSpan(), 0, underlinedText.Length(), SpanTypes.Paragraph);
                    detailNotAvailable.SetText(underlinedText, TextView.BufferType.Spannable);
                    detailNotAvailable.Gravity = GravityFlags.Center;
                    footerSpazio.Visibility = ViewStates.Visible;
                    detailNotAvailable.Visibility = ViewStates.Visible;
                    // A rebuild adds a new handler to a fresh view, but imBusy still blocks a
                    // second download while one runs or after one succeeded.
                    detailNotAvailable.Click += delegate (object sender, EventArgs ev)
                    {
                        // Passes the views of this inflated layout, so the download updates the
                        // panel that started it.
                        SaveImage(Context, e.NewElement.FolderPath, e.NewElement.ItemKey, detailImage, detailNotAvailable, imgFile, iconDetail, labelDetail, progressBar);
                    };
                }
            }
            else
            {
                // For items that are not images, the body height is fixed at 125 dp further down.
                detailNotAvailable.Visibility = ViewStates.Gone;
                footerSpazio.Visibility = ViewStates.Visible;
                iconDetail.SetImageResource(e.NewElement.AndroidImageResourceID);
                iconDetail.Visibility = ViewStates.Visible;
                labelDetail.Text = e.NewElement.Label;
                labelDetail.Visibility = ViewStates.Visible;
                footerSpazio.Visibility = ViewStates.Visible;
                labelDetail.Text = e.NewElement.Label;
                labelDetail.Visibility = ViewStates.Visible;
                detailImage.Visibility = ViewStates.Gone;

                iconDetail.SetImageResource(e.NewElement.AndroidImageResourceID);
                iconDetail.Visibility = ViewStates.Visible;
                detailNotAvailable.Visibility = ViewStates.Visible;
                var layoutParams = bodyDettaglio.LayoutParameters;
                // The density conversion truncates: at a density of 2.0 this gives 250 px, and at
                // 2.625 it gives 328 px.
                int heightInPixels = (int)(125 * Resources.DisplayMetrics.Density);
                layoutParams.Height = heightInPixels;
            }

            // Marks the action bar complete and sets the current page to the file list before
            // asking the cell delegate to close the detail page.
            buttonPreview.Click += delegate(object sender, EventArgs ev)
            {
                e.NewElement.cellEventDelegate.ActionBarComplete = true;
                App.CurrentPage = App.CurrentPageEnum.FilePage;
                e.NewElement.cellEventDelegate.CloseDetailPage();
            };
            
            // Installs the new layout as the native control, replacing any earlier one.
            SetNativeControl(view);
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // After detaching, a "Refresh" message no longer rebuilds this renderer.
            MessagingCenter.Unsubscribe<string>(this, "Refresh");
            // The image is removed from the view before the bitmap is disposed, so the view no
            // longer refers to it.
            this.detailImage?.SetImageBitmap(null);
            this.detailImage = null;
            
            if (myBitmap != null)
            {
                myBitmap.Dispose();
                this.myBitmap = null;
            }
        }

        /// <summary>
        /// The download runs on a background thread and every view change is posted back to the
        /// main thread. On success imBusy stays set, so the link cannot start a second download.
        /// </summary>
        private async void SaveImage(Context context, string folderPath, string itemKey, ImageView detailImage, TextView detailNotAvailable, Java.IO.File imgFile, ImageView iconDetail, TextView labelDetail, Android.Widget.ProgressBar progressBar)
        {
            if (!this.imBusy)
            {
                imBusy = true;

                // Clearing the link text leaves only the progress bar visible while the download
                // runs.
                detailNotAvailable.Text = "";
                progressBar.Visibility = ViewStates.Visible;

                var path = System.IO.Path.Combine(context.FilesDir.AbsolutePath, folderPath);
                // Ensures that FilesDir/folderPath exists before anything is saved.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var filename = System.IO.Path.Combine(context.FilesDir.AbsolutePath, itemKey);

                // Removes any earlier file at the target path before the download starts.
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }

                // Keeps the network download off the UI thread; this method returns to its caller
                // at the await.
                await Task.Run(() =>
                {
                    IBLResult<byte[]> saveFileResult = BLManager.Instance.DownloadFile(itemKey);

                    // A failed download skips the save and goes to the error path below.
                    if (saveFileResult.Result.Value)
                    {
                        // Writes the preview cache at its full path under FilesDir, where the view reads it back.
                        if (!DependencyService.Get<ISaveFile>().SaveFile(saveFileResult.Data, filename))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // On failure the link comes back, so the download can be tried again.
                                imBusy = false;
                                progressBar.Visibility = ViewStates.Gone;
                                detailNotAvailable.Text = "Scarica e mostra Anteprima";
                                // The error alert is built on the main activity, not on this
                                // renderer's context.
                                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(MainActivity.Instance);

                                alert.SetTitle("Errore durante il download");

                                alert.SetNegativeButton("OK", (senderAlert, args) =>
                                {

                                });
                                alert.Show();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Decodes the newly saved file from the same FilesDir/ItemKey path
                                // that a rebuild would read.
                                imgFile = new Java.IO.File(context.FilesDir, itemKey);
                                Bitmap myBitmap = BitmapFactory.DecodeFile(imgFile.AbsolutePath);

                                detailImage.SetImageBitmap(myBitmap);
                                detailNotAvailable.Visibility = ViewStates.Gone;
                                detailImage.Visibility = ViewStates.Visible;
                                iconDetail.Visibility = ViewStates.Gone;
                                labelDetail.Visibility = ViewStates.Gone;
                                progressBar.Visibility = ViewStates.Gone;
                            });
                        }
                    }
                    else
                    {
                        // Same recovery as a failed save: imBusy is cleared, the link comes back
                        // and an alert is shown.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                                // On failure the link comes back, so the download can be tried again.
                                imBusy = false;
                                progressBar.Visibility = ViewStates.Gone;
                                detailNotAvailable.Text = "Scarica e mostra Anteprima";
                                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(MainActivity.Instance);
                                alert.SetTitle("Errore durante il download");
                                alert.SetNegativeButton("OK", (senderAlert, args) =>
                                {

                                });
                                alert.Show();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Follows the same flow as SaveImage and shares its imBusy flag, so neither download can
        /// start while the other holds it. The bytes go to a downloads location, and a PDF viewer
        /// is then opened on them.
        /// </summary>
        private async void SavePdf(Context context, string folderPath, string itemKey, TextView detailNotAvailable, Java.IO.File pdfFile, Intent intent, TextView labelDetail, Android.Widget.ProgressBar progressBar)
        {
            if (!this.imBusy)
            {
                imBusy = true;

                detailNotAvailable.Text = "";
                progressBar.Visibility = ViewStates.Visible;

                var path = System.IO.Path.Combine(context.FilesDir.AbsolutePath, folderPath);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Any earlier file at FilesDir/ItemKey is still deleted, although this method
                // saves the bytes through SaveDownloadedFile.
                var filename = System.IO.Path.Combine(context.FilesDir.AbsolutePath, itemKey);

                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }

                await Task.Run(() =>
                {
                    IBLResult<byte[]> saveFileResult = BLManager.Instance.DownloadFile(itemKey);

                    if (saveFileResult.Result.Value)
                    {
                        // Saves under the last path segment only. For ".../files/docs/report.pdf",
                        // the name passed is "report.pdf".
                        if (!DependencyService.Get<ISaveFile>().SaveDownloadedFile(filename.Substring(filename.LastIndexOf("/") + 1), saveFileResult.Data))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // On failure the link comes back, so the download can be tried again.
                                imBusy = false;
                                progressBar.Visibility = ViewStates.Gone;
                                detailNotAvailable.Text = "Scarica e mostra Anteprima";
                                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(MainActivity.Instance);

                                alert.SetTitle("Errore durante il download");

                                alert.SetNegativeButton("OK", (senderAlert, args) =>
                                {

                                });
                                alert.Show();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Rebuilds the path as the public Downloads folder plus the last
                                // segment of ItemKey, the same name that was used for the save.
                                Java.IO.File path2 = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                                pdfFile = new Java.IO.File(path2, itemKey.Substring(itemKey.LastIndexOf("/") + 1));
                                Android.Net.Uri u = Android.Net.Uri.Parse("file://" + pdfFile.AbsolutePath);
                                intent.SetDataAndType(u, "application/pdf");
                                // Requests a new task for the viewer, together with
                                // ClearWhenTaskReset.
                                intent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);

                                try
                                {
                                    // Any failure to start a viewer, such as no installed app
                                    // handling the PDF type, ends in a short toast instead of an
                                    // exception.
                                    Forms.Context.StartActivity(intent);
                                }
                                catch (System.Exception ex)
                                {
                                    Toast.MakeText(Forms.Context, "Nessuna applicazione disponibile per visualizzare il PDF", ToastLength.Short).Show();
                                }
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // On failure the link comes back, so the download can be tried again.
                            imBusy = false;
                            progressBar.Visibility = ViewStates.Gone;
                            detailNotAvailable.Text = "Scarica e mostra Anteprima";
                            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(MainActivity.Instance);

                            alert.SetTitle("Errore durante il download");

                            alert.SetNegativeButton("OK", (senderAlert, args) =>
                            {

                            });
                            alert.Show();
                        });
                    }
                });
            }
        }
    }
}
