/*
 * Loads the list for one folder level, or the public shares, off the main thread and binds it to
 * the current fragment's sticky list. OnPreExecute shows a loading popup. RunInBackground builds a
 * new FileListAdapter on MainActivity and returns the row count or a negative status.
 * OnPostExecute then dismisses the popup and acts on that status. The static IsLocked flag stays
 * true from OnPreExecute until OnPostExecute, and callers check it to avoid a second load and to
 * ignore list taps meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using SecureDrive.Model.FileList;
using Xamarin.Forms;

namespace SecureDrive.Droid
{
    public class GetItemList : AsyncTask<string, string, int>
    {
        FileListFragment _instanceFragment;
        MainActivity _context;
        ContentPage _page;

        FileListResult fListResult;

        /// <summary>
        /// Shared by all instances, so only one task at a time sets IsLocked or runs the background
        /// load.
        /// </summary>
        static object _lock = new object();
        public static bool IsLocked = false;

        LoadingPage loadinPage;

        public GetItemList(FileListFragment instanceFragment, MainActivity context, ContentPage page)
        {
            _instanceFragment = instanceFragment;
            _context = context;
            _page = page;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();

            lock (_lock)
            {
                IsLocked = true;
                if (_context != null && !_context.IsFinishing)
                {
                    if (loadinPage != null)
                    {
                        _page.DismissPopup(loadinPage);
                    }

                    loadinPage = new LoadingPage("Caricamento in corso...");
                    _page.ShowPopup(loadinPage);
                }
            }
        }

        /// <summary>
        /// IsLocked is cleared before any alert is awaited, so taps and new loads work again while
        /// an alert is showing.
        /// </summary>
        protected override async void OnPostExecute(int result)
        {
            base.OnPostExecute(result);
            lock (_lock)
            {
                IsLocked = false;
            }
            // -1 means the list couldn't be loaded, and the user may start a fresh task for the
            // current level. -2 means the session is no longer authorised. -3 means the app came
            // back from being stopped while not connected, and only the popup is closed. Zero or
            // more is the row count to bind.
            switch (result)
            {
                case -1:
                    _page.DismissPopup(loadinPage);
                    loadinPage = null;
                    bool ok = false;
                    if (_context.ShowAllFiles)
                    {
                        ok = await _page.DisplayAlert("Caricamento", "Non è stato possibile scaricare la lista dei file. Ricaricare?", "Si", "No");
                    }
                    else
                    {
                        ok = await _page.DisplayAlert("Caricamento", "Non è stato possibile scaricare la lista delle condivisioni. Ricaricare?", "Si", "No");
                    }
                    if (ok)
                    {
                        new GetItemList(_instanceFragment, _context, _page).Execute(MainActivity.Instance.FolderLevel, "");
                    }
                    return;
                case -2:
                    _page.DismissPopup(loadinPage);
                    loadinPage = null;
                    await _page.DisplayAlert("Errore", "Non sei più autorizzato. Ora verrai rimandato alla login", "OK");

                    // A RememberMe of zero or less sends the user to the login activity; otherwise
                    // the client is marked disconnected and the PIN page is shown.
                    if (App.Database.GetFirstItem().RememberMe <= 0)
                    {
                        MainActivity.Instance.DontShowLogin = true;
                        MainActivity.Instance.StartLoginActivity();
                    }
                    else
                    {
                        MainActivity.Instance.IsClientDisconnected = true;
                        App.Retype = false;

                        App.NeedStopService = false;
                        MainActivity.Instance.DontShowLogin = false;
                        MainActivity.Instance.ShowRequestPINPage();
                    }

                    return;
                case -3:
                    _page.DismissPopup(loadinPage);
                    loadinPage = null;
                    return;
                default:
                    {

                        // With no fragment, a new FilePage with its own delegate becomes the app
                        // page; RefreshFileList makes its fragment reload when it resumes.
                        if (_instanceFragment == null)
                        {
                            _page.DismissPopup(loadinPage);
                            loadinPage = null;
                            var filePage = new FilePage(MainActivity.Instance);
                            filePage.Delegate.BLManager = BLManager.Instance;
                            MainActivity.Instance.EventDelegate = filePage.Delegate;

                            App.RefreshFileList = true;
                            App.CurrentPage = App.CurrentPageEnum.FilePage;
                            MainActivity.Instance.SetPage(App.GetFilePage(filePage));
                            return;
                        }

                        // A fragment without a view has nothing to bind to, so only the popup is
                        // closed.
                        if (_instanceFragment.View == null)
                        {
                            _page.DismissPopup(loadinPage);
                            loadinPage = null;
                            return;
                        }

                        var stickyList = _instanceFragment.View.FindViewById<com.refractored.components.stickylistheaders.StickyListHeadersListView>(Resource.Id.stickyList);
                        // The adapter built in RunInBackground is bound here on the main thread,
                        // with multiple choice enabled on the list.
                        _context.FileListAdapter.NotifyDataSetChanged();
                        stickyList.Adapter = _context.FileListAdapter;
                        stickyList.ChoiceMode = ChoiceMode.Multiple;

                        setVisibilityEmptyView();

                        var buttonsLayout = _instanceFragment.View.FindViewById<LinearLayout>(Resource.Id.btnLayoutFolder);

                        // The folder buttons show only in the full file view below the root; at
                        // the root, the full view also normalises the level to the empty string.
                        if (string.IsNullOrEmpty(_context.FolderLevel) || _context.ShowAllFiles == false)
                        {
                            if (_context.ShowAllFiles)
                            {
                                _context.FolderLevel = "";
                            }
                            buttonsLayout.Visibility = ViewStates.Gone;

                        }

                        if (_context.ShowAllFiles && !string.IsNullOrEmpty(_context.FolderLevel))
                        {
                            buttonsLayout.Visibility = ViewStates.Visible;
                        }

                        // The subtitle shows last_commit.date, read as seconds since the Unix
                        // epoch, as a local short date; with no last_commit it is left as it was.
                        // While a background operation runs, the ongoing-status string is shown
                        // instead.
                        if (_context.operationsLoading == false)
                        {
                            if (fListResult.last_commit != null)
                            {
                                _context.ActionBar.Subtitle = "Ultima modifica: " + new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(fListResult.last_commit.date).ToLocalTime().ToShortDateString();
                            }
                        }
                        else
                        {
                            _context.ActionBar.SetSubtitle(Resource.String.operationStatus_onGoing);
                        }

                        _page.DismissPopup(loadinPage);
                        loadinPage = null;
                        break;
                    }

            }

        }

        /// <summary>
        /// Picks the empty-list text and how many rows still count as empty. In the full view a
        /// count of one or less shows the message, so a folder holding only its back row reads as
        /// empty. In the shares view only a count of zero does, and the shares message is used.
        /// </summary>
        private void setVisibilityEmptyView()
        {
            var emptyTextId = 0;
            var numberLinesToShow = 0;

            if (_context.ShowAllFiles)
            {
                emptyTextId = Resource.String.files_empty_view;
                numberLinesToShow = 1;
            }
            else if (_context.ShowAllFiles == false || _context.FolderLevel == "")
            {
                numberLinesToShow = 0;
                if(_context.ShowAllFiles == false)
                {
                    emptyTextId = Resource.String.shares_empty_view;
                }
            }

            _instanceFragment.txtView.SetText(emptyTextId);

            if(_context.FileListAdapter.Count <= numberLinesToShow )
            {
                _context.instanceFragment.txtView.Visibility = ViewStates.Visible;
            }
            else
            {
                _context.instanceFragment.txtView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The whole background load runs under _lock. The first run after MainActivity.IsStopped
        /// was set clears that flag, then loads only when connected and returns -3 otherwise.
        /// </summary>
        protected override int RunInBackground(params string[] @params)
        {
            lock (_lock)
            {
                IsLocked = true;

                if (MainActivity.Instance.IsStopped)
                {
                    MainActivity.Instance.IsStopped = false;
                    if (BLManager.Instance.GetConnectedStatus() == Model.Enum.ConnectedStatusEnum.CONNECTED)
                    {
                        return GetFileList(@params[0], @params[1]);
                    }
                    else
                    {
                        return -3;
                    }
                }
                else
                {
                    return GetFileList(@params[0], @params[1]);
                }
            }
        }

        /// <summary>
        /// Fills fListResult from BLManager.Files and filters it, by folder level in the full view
        /// or down to the public shares otherwise. A null list, an empty list at the root or a
        /// failed dataset load gives -1. A disconnected manager gives -2, which overrides -1
        /// because it is checked last.
        /// </summary>
        private int GetFileList(string folderLevel, string searchParam)
        {
            string parentFolder = string.Empty;
            string parentParentFolder = string.Empty;
            List<File> resultList = null;
            int resultStatus = 0;

            if (folderLevel == null) folderLevel = "";

            fListResult = _context.EventDelegate.BLManager.Files;
            if (_context.ShowAllFiles)
            {
                resultList = fListResult.FilterFile(folderLevel);

                if (resultList == null || (folderLevel == "" && resultList.Count == 0) || BLManager.Instance.IsDatasetLoadFailed)
                {
                    resultStatus = -1;
                }
            }
            else
            {
                var shares = _context.EventDelegate.BLManager.GetListPublicShares();
                resultList = fListResult.GetSharedFiles(shares.Data);

                if (resultList == null || BLManager.Instance.IsDatasetLoadFailed)
                {
                    resultStatus = -1;
                }
                // Unsubscribing first leaves a single RefreshSharing handler, with the string
                // "SharingPageUpdate" as subscriber, however many share loads run; each such
                // message starts a new load on the main thread.
                MessagingCenter.Unsubscribe<string>("SharingPageUpdate", "RefreshSharing");
                MessagingCenter.Subscribe<string>("SharingPageUpdate", "RefreshSharing", (p) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                   {
                       new GetItemList(_context.instanceFragment, _context, FilePageRenderer.Page).Execute(MainActivity.Instance.FolderLevel, "");
                   });
                });
            }

            if (_context.EventDelegate.BLManager.IsDisconnected)
            {
                resultStatus = -2;
            }


            if (resultStatus < 0)
            {
                return resultStatus;
            }

            // For a level with a trailing slash such as "a/b/", the split gives "a", "b" and "",
            // so parentFolder is "a/b" and parentParentFolder is "a/". Only the full view gets
            // this back row, inserted at index 0, which the fragment turns into a back press.
            var indexFolderLevel = folderLevel.Split('/');
            if (folderLevel.Length > 0)
            {
                parentFolder = folderLevel.Substring(0, (folderLevel.Length - (indexFolderLevel[indexFolderLevel.Length - 1] + "/").Length));
                parentParentFolder = folderLevel.Substring(0, (folderLevel.Length - (indexFolderLevel[indexFolderLevel.Length - 2] + "/").Length));

                if (_context.ShowAllFiles)
                {
                    resultList.Insert(0, new File
                    {
                        etag = parentFolder,
                        key = parentParentFolder,
                        isBack = true
                    });
                }
            }

            // The adapter replaces MainActivity.FileListAdapter here, off the main thread, and
            // OnPostExecute binds it; the returned count includes the back row.
            _context.FileListAdapter = new FileListAdapter(_context, _context.EventDelegate, resultList);
            _context.FileListAdapter.FileListResult = fListResult;
            return resultList.Count;
        }
    }
}
