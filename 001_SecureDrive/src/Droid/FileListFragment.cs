/*
 * Shows one folder level of the file list in a sticky-header list and turns taps into navigation.
 * Opening a folder pushes a new fragment onto the back stack through addFragmentToStack. That
 * method first writes the level to MainActivity.Instance.FolderLevel, so the new fragment's
 * OnCreateView sees it, and MainActivity.Instance.instanceFragment is repointed to whichever
 * fragment sits in contentFrame. The rows are filled by a GetItemList task started from
 * FilterFileFolderLevel; while it runs, the static GetItemList.IsLocked flag stops a second load
 * and makes list taps be ignored. Folders under App.FolderSecure ask for a passphrase first
 * whenever BLManager.Instance.MK is null or empty.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using SecureDrive.Model.FileList;
using Xamarin.Forms;
using static Android.App.DatePickerDialog;
using static Android.Widget.AdapterView;

namespace SecureDrive.Droid
{
    public class FileListFragment : Android.App.Fragment
    {
        private Android.Widget.Button btnLoad;
        private Android.Widget.Button btnCreate;
        private Android.Widget.Button btnTakePhoto;

        /// <summary>
        /// Static, so every instance of this fragment on the back stack shares one item-click lock
        /// and taps are handled one at a time.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// The empty-list message; GetItemList sets its text and its visibility after each load.
        /// </summary>
        public TextView txtView;

        /// <summary>
        /// Folder level this fragment was created for, read from the "folder" argument in
        /// OnCreateView; it stays empty at the root and is what CreateFolderClick receives.
        /// </summary>
        private string _folderLevel = "";
        public string FolderLevel
        {
            get
            {
                return _folderLevel;
            }
        }

        /// <summary>
        /// Builds a fragment for the given level and carries the level in the arguments bundle
        /// under "folder", which Android keeps when the fragment is recreated. The new fragment is
        /// registered at once as MainActivity's current fragment.
        /// </summary>
        static FileListFragment newInstance(string folder)
        {
            FileListFragment listFragment = new FileListFragment();
            var bundle = new Bundle();

            bundle.PutString("folder", folder);
            listFragment.Arguments = bundle;
            MainActivity.Instance.instanceFragment = listFragment;

            return listFragment;
        }

        /// <summary>
        /// Subscribes to "RequestPassphrase_Ok" messages whose sender is a File; that file's
        /// folderLevel is then opened as a new fragment on the main thread. OnPause removes the
        /// subscription, so a paused fragment doesn't react.
        /// </summary>
        void registerMessengingCenter()
        {
            MessagingCenter.Subscribe<File>(this, "RequestPassphrase_Ok", (sender) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    addFragmentToStack(sender.folderLevel);
                });
            });
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Views.View view = inflater.Inflate(Resource.Layout.FileListFrag, container, false);

            var stickyList = view.FindViewById<com.refractored.components.stickylistheaders.StickyListHeadersListView>(Resource.Id.stickyList);

            // Arguments is null for a fragment not made by newInstance, which leaves _folderLevel
            // empty.
            if (Arguments != null)
            {
                _folderLevel = Arguments.GetString("folder");
            }

            // The check reads the activity's level, not this fragment's argument;
            // addFragmentToStack sets both to the same value before the fragment is created. At
            // the root the folder buttons are hidden and their click handlers are never attached.
            if (string.IsNullOrEmpty(MainActivity.Instance.FolderLevel))
            {
                var buttonsLayout = view.FindViewById<LinearLayout>(Resource.Id.btnLayoutFolder);
                buttonsLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                btnLoad = view.FindViewById<Android.Widget.Button>(Resource.Id.btnLoad);
                btnLoad.Click += btnUpload_Click;

                btnCreate = view.FindViewById<Android.Widget.Button>(Resource.Id.btnFolder);
                btnCreate.Click += btnCreate_Click;

                btnTakePhoto = view.FindViewById<Android.Widget.Button>(Resource.Id.btnTakePhoto);
                btnTakePhoto.Click += btnTakePhoto_Click;
            }

            // Removing before adding makes sure the handler is attached exactly once.
            stickyList.ItemClick -= stickyList_ItemClick;
            stickyList.ItemClick += stickyList_ItemClick;

            txtView = view.FindViewById<TextView>(Resource.Id.txtEmptyView);

            return view;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Pairs with registerMessengingCenter in OnResume, so the fragment stops opening
            // folders on passphrase confirmation while it is paused.
            MessagingCenter.Unsubscribe<File>(this, "RequestPassphrase_Ok");
        }

        public override void OnResume()
        {
            base.OnResume();

            // All the work below runs only while App.RefreshFileList is set; otherwise resuming
            // leaves the list as it is.
            if (App.RefreshFileList)
            {
                registerMessengingCenter();
                // Resuming always returns to the full file view rather than the shares view.
                if (!MainActivity.Instance.ShowAllFiles)
                {
                    MainActivity.Instance.ShowAllFiles = true;
                }

                // The fragment on top of contentFrame may not be this one, so the lookups below
                // use that fragment, and it becomes MainActivity's current fragment.
                FileListFragment fileListFragment = (FileListFragment)Activity.FragmentManager.FindFragmentById(Resource.Id.contentFrame);

                MainActivity.Instance.instanceFragment = fileListFragment;
                // A null level is normalised to the empty string used for the root, where the
                // folder buttons are hidden.
                if (MainActivity.Instance.FolderLevel == null || MainActivity.Instance.FolderLevel == "")
                {
                    MainActivity.Instance.FolderLevel = "";
                    var btnLayout = fileListFragment.View.FindViewById<LinearLayout>(Resource.Id.btnLayoutFolder);
                    btnLayout.Visibility = ViewStates.Gone;
                }

                if (MainActivity.Instance.EventDelegate != null)
                {
                    MainActivity.Instance.EventDelegate.ActionBarComplete = true;
                }

                // The empty-list text stays hidden until the reload decides whether the list is
                // empty.
                var fileListFragmentView = fileListFragment.View.FindViewById<TextView>(Resource.Id.txtEmptyView);
                fileListFragmentView.Visibility = ViewStates.Gone;

                FilterFileFolderLevel();
            }
        }

        /// <summary>
        /// Reloads the list for MainActivity.Instance.FolderLevel, with an empty search string,
        /// into the fragment on top of contentFrame. Nothing starts while a GetItemList is running,
        /// so a call made during a load is dropped, not queued.
        /// </summary>
        public void FilterFileFolderLevel()
        {
            MainActivity.Instance.instanceFragment = (FileListFragment)MainActivity.Instance.FragmentManager.FindFragmentById(Resource.Id.contentFrame);
            if (!GetItemList.IsLocked)
            {
                new GetItemList(MainActivity.Instance.instanceFragment, MainActivity.Instance, FilePageRenderer.Page).Execute(MainActivity.Instance.FolderLevel, "");
            }
        }

        /// <summary>
        /// The level must be stored on MainActivity before newInstance, because the new fragment's
        /// OnCreateView and the GetItemList load both read it from there. AddToBackStack lets a
        /// back press pop the level again. The commit runs asynchronously, and a BackStackChanged
        /// handler then reloads the list.
        /// </summary>
        void addFragmentToStack(string folderLevel)
        {
            MainActivity.Instance.FolderLevel = folderLevel;
            var fileList = FileListFragment.newInstance(folderLevel);

            var transation = MainActivity.Instance.FragmentManager.BeginTransaction();
            transation.Add(Resource.Id.contentFrame, fileList);
            transation.SetTransition(FragmentTransit.FragmentFade);
            transation.AddToBackStack(null);
            transation.Commit();
        }

        /// <summary>
        /// Each early return below drops the tap while a list load, the detail page or the sharing
        /// detail page reports itself busy, or while the row view is disabled.
        /// </summary>
        void stickyList_ItemClick(object sender, ItemClickEventArgs e)
        {
            lock (_lock)
            {
                if (GetItemList.IsLocked)
                {
                    return;
                }

                if (DetailPage.IsLocked)
                {
                    return;
                }

                if (SharingPageDetail.IsLocked)
                {
                    return;
                }

                if (!e.View.Enabled)
                {
                    return;
                }

                // Each row view carries its FileHolder in Tag, and the tapped file comes from it.
                var item = ((FileHolder)(e.View.Tag)).file;

                if (item.IsFolder())
                {
                    // The key is compared with App.FolderSecure without regard to case; such
                    // folders need the passphrase step first while BLManager.Instance.MK is null
                    // or empty.
                    if (item.key.ToLowerInvariant().StartsWith(App.FolderSecure.ToLowerInvariant()))
                    {
                        if (BLManager.Instance.MK == null || BLManager.Instance.MK.Length == 0)
                        {
                            // Wait blocks the tap until EncryptionSetupTest has answered. The
                            // dialogs are only posted to the main thread, so they open after this
                            // handler returns. True asks for the existing passphrase, while false
                            // or no value asks to set one. App.CurrentFile keeps the tapped
                            // folder, and the folder itself is not opened here in either case.
                            Task.Run(() =>
                            {
                                App.CurrentFile = item;
                                var result = BLManager.Instance.EncryptionSetupTest();
                                if (result.Result.HasValue)
                                {
                                    if (result.Result.Value)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MainActivity.Instance.EventDelegate.ShowRequestPassphrase();
                                        });

                                        return;
                                    }
                                }
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MainActivity.Instance.EventDelegate.ShowSetPassphrase();
                                });
                            }).Wait();
                            return;
                        }
                    }

                    // The back row built by GetItemList pops this level instead of pushing its
                    // key.
                    if (item.isBack)
                    {
                        MainActivity.Instance.OnBackPressed();
                    }
                    else
                    {
                        // The action bar menu is rebuilt before the new level is pushed.
                        MainActivity.Instance.InvalidateOptionsMenu();
                        addFragmentToStack(item.folderLevel);
                    }
                }
                else
                {
                    // In the full view a file opens the detail page, and in the shares view it
                    // opens the sharing page; App.CurrentPage records which. Nothing opens while
                    // EventDelegate is null.
                    if (MainActivity.Instance.ShowAllFiles)
                    {
                        if (MainActivity.Instance.EventDelegate != null)
                        {
                            MainActivity.Instance.EventDelegate.ActionBarComplete = false;
                            App.CurrentPage = App.CurrentPageEnum.Dettagli;
                            MainActivity.Instance.EventDelegate.OpenDetailPage(item, MainActivity.Instance.EventDelegate);
                        }
                    }
                    else
                    {
                        if (MainActivity.Instance.EventDelegate != null)
                        {
                            MainActivity.Instance.EventDelegate.ActionBarComplete = false;
                            App.CurrentPage = App.CurrentPageEnum.Condivisioni;
                            MainActivity.Instance.EventDelegate.OpenSharingPage(item, MainActivity.Instance.EventDelegate, false);
                        }
                    }
                }
                // Ends any selection mode on the adapter once a tap has been handled.
                MainActivity.Instance.FileListAdapter.ActionModeFinish();
            }
        }

        /// <summary>
        /// Creates a folder inside this fragment's own level, after closing any selection mode.
        /// </summary>
        void btnCreate_Click(object sender, EventArgs e)
        {
            if (MainActivity.Instance.EventDelegate != null)
            {
                if (MainActivity.Instance.FileListAdapter != null)
                {
                    MainActivity.Instance.FileListAdapter.ActionModeFinish();
                }

                MainActivity.Instance.EventDelegate.CreateFolderClick(FolderLevel);
            }
        }

        /// <summary>
        /// Opens the file browser page for upload, but only while EventDelegate is set.
        /// </summary>
        void btnUpload_Click(object sender, EventArgs e)
        {
            if (MainActivity.Instance.EventDelegate != null)
            {
                if (MainActivity.Instance.FileListAdapter != null)
                {
                    MainActivity.Instance.FileListAdapter.ActionModeFinish();
                }

                MainActivity.Instance.ShowBrowserFilePage();
            }
        }

        void btnTakePhoto_Click(object sender, EventArgs e)
        {
            MainActivity.Instance.TakePhoto();
        }
    }
}
