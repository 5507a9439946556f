/*
 * Adapts local files and folders to an Android list, showing each entry's icon, name and
 * modification day. The constructor fills it once, and AddDirectoryContents swaps the whole set on
 * each folder change. GetView reuses row views through a holder kept in the view's Tag.
 */
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace SecureDrive.Droid
{
    /// <summary>
    /// Rows of the local file browser: icon, name and modified date. Row 0 below the root is the
    /// parent folder that FileBrowserFragment inserts as the back entry.
    /// </summary>
    public class FileBrowserListAdapter : BaseAdapter<FileSystemInfo>
    {
        private readonly Context _context;
        List<FileSystemInfo> _files;

        public FileBrowserListAdapter(Context context, FileSystemInfo[] files)
        {
            _context = context;
            // Copies the array, so later changes to it do not reach the list.
            _files = new List<FileSystemInfo>(files);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override FileSystemInfo this[int position]
        {
            get
            {
                return _files[position];
            }
        }

        /// <summary>
        /// Hides the base GetItem, which returns a Java object, and gives callers the typed entry
        /// instead.
        /// </summary>
        public new FileSystemInfo GetItem(int position)
        {
            return _files[position];
        }

        public override int Count
        {
            get
            {
                return _files.Count;
            }
        }

        /// <summary>
        /// Replaces the rows with the given entries and redraws the list.
        /// </summary>
        public void AddDirectoryContents(IList<FileSystemInfo> directoryContents)
        {
            _files = new List<FileSystemInfo>(directoryContents);
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            FileSystemInfo fsi = _files[position];
            View view = convertView;
            FileListRowViewHolder holder;

            // Only a newly inflated row looks up its child views. A recycled row takes them from
            // the holder in its Tag.
            if (view == null)
            {
                view = _context.GetLayoutInflater().Inflate(Resource.Layout.file_picker_list_item, parent, false);
                holder = new FileListRowViewHolder(view.FindViewById<TextView>(Resource.Id.file_picker_text), view.FindViewById<ImageView>(Resource.Id.file_picker_image), view.FindViewById<TextView>(Resource.Id.file_picker_updateDate));
                view.Tag = holder;
            }
            else
            {
                holder = (FileListRowViewHolder)view.Tag;
            }

            int icon = fsi.IsDirectory() ? Resource.Drawable.folder : Resource.Drawable._ft__0132_file;
            // Row 0 gets the back icon whenever the browser is not at "/", matching the parent
            // entry placed there. At the root the first entry keeps its own icon.
            if (position == 0 && BrowserFileActivity.Instance.currenceDirectory != "/")
            {
                icon = Resource.Drawable.ic_back;
            }
            // "dd MMM" gives the day and the abbreviated month in the current culture, such as "05
            // Mar". The year and time are not shown.
            holder.Update(fsi.Name, icon, fsi.LastWriteTime.ToString("dd MMM"));
            return view;
        }
    }
}
