/*
 * Lets the user pick a local file to upload by browsing the device's directories, with one list
 * fragment per directory. Each folder tap pushes a new fragment that carries the folder path in
 * its "folder" argument; OnCreate copies that path into
 * BrowserFileActivity.Instance.currenceDirectory, the shared current path, and OnResume lists it.
 * Row 0 of any directory other than "/" is a back entry: tapping it rewinds the shared path and
 * pops the back stack, so the fragment shown again reloads on resume. Tapping a file sends its
 * bytes through MainActivity's EventDelegate to the current remote folder and closes the browser,
 * asking first when a file of that name is already listed there.
 */
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SecureDrive.Model.FileList;
using SecureDrive.BL.Manager;
using Device = Xamarin.Forms.Device;

namespace SecureDrive.Droid
{
    public class FileBrowserFragment : ListFragment
    {
        /// <summary>
        /// Starts empty and is filled by RefreshFilesList on every resume.
        /// </summary>
        FileBrowserListAdapter _adapter;
        /// <summary>
        /// Row last clicked; uploadFile reads it, including later from the overwrite dialog's
        /// callback.
        /// </summary>
        FileSystemInfo _fileSystemInfo;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Only fragments made by newInstance carry arguments; a fragment without them leaves
            // the shared path as the activity set it.
            if (Arguments != null) {
                BrowserFileActivity.Instance.currenceDirectory = Arguments.GetString("folder"); }
            
            _adapter = new FileBrowserListAdapter(Activity, new FileSystemInfo[]{});
            ListAdapter = _adapter;
        }

        /// <summary>
        /// Uploads file to server.
        /// </summary>
        private void uploadFile()
        {
            // The remote target is MainActivity's FolderLevel, not the local path, and the whole
            // file is read into memory before the call.
            MainActivity.Instance.EventDelegate.UploadClick(MainActivity.Instance.FolderLevel, _fileSystemInfo.Name, System.IO.File.ReadAllBytes(_fileSystemInfo.FullName));

            BrowserFileActivity.Instance.Finish();
        }

        /// <summary>
        /// Lists the files when file or folder is clicked.
        /// </summary>
        /// <param name="l">List view.</param>
        /// <param name="v">V.</param>
        /// <param name="position">Position.</param>
        /// <param name="id">Identifier.</param>
        public override void OnListItemClick(ListView l, Android.Views.View v, int position, long id)
        {
            _fileSystemInfo = _adapter.GetItem(position);

            if (Helpers.IsFile(_fileSystemInfo))
            {
                // Remote key the upload would take: level "docs/" and file "a.pdf" give
                // "docs/a.pdf", which is checked against the files already listed.
                string Forlder = MainActivity.Instance.FolderLevel + _fileSystemInfo.Name;

                FileListResult fileList = BLManager.Instance.CurrentFiles;

                // With no current remote listing, the upload goes ahead without a prompt.
                if (fileList != null && fileList.Exists(Forlder))
                {
                    // The confirmation is built on the main thread; "SI" uploads and "NO" drops
                    // the click.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        new AlertDialog.Builder(BrowserFileActivity.Instance)
                            .SetTitle("File esistente")
                            .SetMessage("Il file è già esistente, vuoi sovrascriverlo?")
                            .SetPositiveButton("SI", (sender, args) =>
                                {
                                    uploadFile();
                                })
                            .SetNegativeButton("NO", (sender, args) =>
                                {
                                    // User pressed no 
                                }).Show();
                    });
                }
                else
                {
                    uploadFile();
                }
            }
            else if (position == 0 && BrowserFileActivity.Instance.currenceDirectory != "/")
            {
                string value = BrowserFileActivity.Instance.currenceDirectory;
                // The back step removes two segments from a path ending in "/": "/a/b/" becomes
                // "/a/", and a top-level "a/" becomes the root "/", as the back key gives.
                string parent = getCurrencyFolder(value, true);
                BrowserFileActivity.Instance.currenceDirectory = parent == string.Empty ? "/" : parent;
                // Popping shows the previous fragment again, and its OnResume lists the path just
                // set.
                FragmentManager.PopBackStackImmediate();
            }
            else
            {
                // Any other row is a folder, and its full path becomes the next fragment's
                // directory.
                addFragmentToStack(_fileSystemInfo.FullName);
            }
            base.OnListItemClick(l, v, position, id);
        }

        /// <summary>
        /// Refreshs the files list.
        /// </summary>
        public override void OnResume()
        {
            // Lists the shared path, so a fragment returned to through the back stack shows
            // whatever the back step set.
            RefreshFilesList(BrowserFileActivity.Instance.currenceDirectory);
            ListView.SetBackgroundColor(new Android.Graphics.Color(221,221,221));
            base.OnResume();
        }

        public void RefreshFilesList(string directory)
        {
            IList<FileSystemInfo> files = new List<FileSystemInfo>();
            var dir = new DirectoryInfo(directory);

            try
            {
                // Outside the root, row 0 is a back entry, which OnListItemClick treats as the
                // back step when it is not a file.
                if (directory != "/")
                {
                    // Its path is the directory with the final segment cut by getCurrencyFolder:
                    // "sdcard/Download/" gives "sdcard/Download".
                    DirectoryInfo back = new DirectoryInfo(getCurrencyFolder(directory));
                    files.Insert(0, back);
                }

                // Only entries that Helpers.IsVisible accepts are listed, after the back entry.
                foreach (FileSystemInfo file in dir.GetFileSystemInfos().Where(item => Helpers.IsVisible(item) == true))
                {
                    files.Add(file);
                }
            }
            catch (Exception ex)
            {
                Log.Error("FileBrowserFragment", "Couldn't access the directory " + dir.FullName + "; " + ex);
                Toast.MakeText(Activity, "Problem retrieving contents of " + directory, ToastLength.Long).Show();
                // On failure the adapter keeps the rows it already had.
                return;
            }

            _adapter.AddDirectoryContents(files);
            ListView.RefreshDrawableState();

            Log.Verbose("FileBrowserFragment", "Displaying the contents of directory {0}.", directory);
        }

        /// <summary>
        /// Returns current folder string.
        /// </summary>
        /// <returns>The folder string.</returns>
        /// <param name="directory">Current directory.</param>
        private string getCurrencyFolder(string directory, bool isBack = false)
        {
            // Cuts one segment plus a slash from the end: the last segment (empty for a path
            // ending in "/") or, with isBack, the one before it. "a/b/" splits into a, b and "",
            // so it gives "a/b", and "a/" with isBack.
            string[] customKeyCurrencyName = directory.Split('/');
            int remove = 1;
            if (isBack)
                remove = 2;
            return directory.Substring(0, directory.Length - (customKeyCurrencyName[customKeyCurrencyName.Length - remove] + "/").Length);
        }

        /// <summary>
        /// Lists the files on list view when user is navigating folder structure.
        /// </summary>
        /// <param name="directory">Directory.</param>
        private void addFragmentToStack(string directory)
        {
            // Rebuilds the path from its non-empty segments, dropping the leading slash and ending
            // in one: "/sdcard/Download" becomes "sdcard/Download/", the form the back step
            // expects.
            string[] customKeyCurrencyName = directory.Split('/');

            string backPath = "";

            foreach (string s in customKeyCurrencyName)
            {
                if(!string.IsNullOrEmpty(s))
                backPath = backPath + s +"/";
            }

            Fragment newFragment = newInstance(backPath);

            FragmentTransaction transaction = Activity.FragmentManager.BeginTransaction();
            transaction.Replace(Droid.Resource.Id.files_fragment, newFragment);
            transaction.SetTransition(FragmentTransit.FragmentOpen);
            // The back-stack entry lets the back key and the back row return to this directory.
            transaction.AddToBackStack(null);
            transaction.Commit();
        }

        /// <summary>
        /// Indicates the creation of a new fragment
        /// </summary>
        /// <returns>The instance.</returns>
        /// <param name="folder">Folder.</param>
        private static FileBrowserFragment newInstance(string folder)
        {
            // The folder travels in the arguments so that OnCreate can read it when the fragment
            // is created.
            var fileBrowserFragment = new FileBrowserFragment();
            var bundle = new Bundle();
            bundle.PutString("folder", folder);

            fileBrowserFragment.Arguments = bundle;
            return fileBrowserFragment;
        }
    }
}
