/*
 * Binds the main list of remote files or shares, grouped under "CARTELLE" and "FILE" sticky
 * headers, and turns taps on a row into actions. Each row's item is kept in a FileHolder on the
 * row's Tag. Tapping the icon plays a two-part flip animation whose listener toggles the
 * selection, keeps FileListResult.files_list in step, counts the selections and opens or closes
 * the multi-select ActionMode. Tapping the overflow icon opens a popup menu whose items depend on
 * the ShowAllFiles mode and on the file's sharing buttons, and passes the choice to EventDelegate.
 * refreshFileShared and Search replace RootFiles under _lockObj, the lock the indexer, Count,
 * GetView and GetHeaderId take to read it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using com.refractored.components.stickylistheaders;
using SecureDrive.Model.FileList;
using SecureDrive.Model.Enum;
using Device = Xamarin.Forms.Device;
using SecureDrive.BL.Manager;

namespace SecureDrive.Droid
{
    /// <summary>
    /// File list adapter.
    /// </summary>
    public class FileListAdapter : BaseAdapter<File>, IStickyListHeadersAdapter, Animation.IAnimationListener
    {
        #region Public properties
        /// <summary>
        /// Number of rows the user has selected, kept by setCount; SetActionMode opens, retitles or
        /// finishes the action bar from it.
        /// </summary>
        public int checkedCount;

        /// <summary>
        /// Used for multi file selection
        /// </summary>
        public bool isActionModeEnabled;

        /// <summary>
        /// Action bar for multi file selection
        /// </summary>
        public ActionMode ActionMode;
        public FileListResult FileListResult;
        public IFileCellDelegate EventDelegate { get; set; }
        #endregion Public properties

        #region Private properties
        private object _lockObj = new object();
        readonly Android.Content.Context _context;
        LayoutInflater _inflater;

        string _folderLevel = "";
        /// <summary>
        /// Rows in display order; the constructor keeps the caller's list object, and
        /// refreshFileShared, Search and DeleteSharing replace or change it.
        /// </summary>
        List<File> RootFiles = new List<File>();
        Animation animation1;
        Animation animation2;
        /// <summary>
        /// Icon being flipped and its file, set by selectItem_Click and read by OnAnimationStart;
        /// GetView's local ivFlip hides this field.
        /// </summary>
        ImageView ivFlip;
        File curFile;
        #endregion Private properties

        #region Android implementation
        public FileListAdapter(Android.Content.Context context, IFileCellDelegate EventDelegate, List<File> files)
        {
            _context = context;
            _inflater = LayoutInflater.From(context);
            this.EventDelegate = EventDelegate;

            // to_middle and from_middle are the two halves of the icon flip; the adapter listens
            // to both and OnAnimationStart tells them apart by reference.
            animation1 = AnimationUtils.LoadAnimation(context, Resource.Animation.to_middle);
            animation2 = AnimationUtils.LoadAnimation(context, Resource.Animation.from_middle);

            animation1.SetAnimationListener(this);
            animation2.SetAnimationListener(this);

            RootFiles = files;
        }
        #endregion Android implementation


        /// <summary>
        /// The id is the position itself, so it shifts whenever rows are inserted or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Reads under the same lock that Search and refreshFileShared hold while replacing
        /// RootFiles.
        /// </summary>
        public override File this[int position]
        {
            get
            {
                lock (_lockObj)
                {
                    return this.RootFiles[position];
                }
            }
        }

        public override int Count
        {
            get
            {
                lock (_lockObj)
                {
                    return this.RootFiles.Count;
                }
            }
        }

        /// <summary>
        /// Verify if the file has is locked and in case it is locked, returns the message related to the opening file
        /// </summary>
        /// <returns>The lock result of the file.</returns>
        /// <param name="file">File.</param>
        private LockResult VerifyIsLocked(File file)
        {
            // The lock state comes from the operation list's locked files; the result carries
            // IsLocked, the lock Type and a message for the row.
            var LockedFileList = BLManager.Instance.OperationList.GetLockedFileList();
            return file.IsLocked(LockedFileList);
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <returns>The view.</returns>
        /// <param name="position">Position.</param>
        /// <param name="convertView">Convert view.</param>
        /// <param name="parent">Parent.</param>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            File item = null;
            View view = convertView;
            ImageView ivFileIcon = null;
            ImageView ivFlip = null;
            FileHolder holder;

            // The item is read once under the lock, and the rest of the binding uses this same
            // object.
            lock (_lockObj)
            {
                item = RootFiles[position];
            }

            // A fresh view gets a new holder and its handlers here; a recycled one takes its
            // holder back from Tag.
            if (view == null)
            {
                holder = new FileHolder { file = item };

                view = Helpers.GetLayoutInflater(_context).Inflate(Resource.Layout.list_item_file, parent, false);
                view.Tag = holder;

                ivFileIcon = view.FindViewById<ImageView> (Resource.Id.ivFileIcon);
                ivFlip = view.FindViewById<ImageView> (Resource.Id.ivFlip);

                ivFileIcon.Click += selectItem_Click;
                ivFlip.Click += icon_Click;
            }
            else
            {
                holder = (FileHolder)view.Tag;

                ivFlip = view.FindViewById<ImageView> (Resource.Id.ivFlip);
                ivFileIcon = view.FindViewById<ImageView> (Resource.Id.ivFileIcon);
            }
      
            // The holder must point at the current item, since the click handlers find the file
            // through the row's Tag.
            holder.file = item;
            // Every handler is removed before the ones this row needs are added, so a view never
            // keeps two subscriptions or a handler left from another kind of row.
            ivFlip.Click -= icon_Click;
            ivFileIcon.Click -= selectItem_Click;
            ivFileIcon.Click -= selectItemBack_Click;

            // The back row at position 0 and folder roots get no menu icon; of these, only the
            // back row's icon navigates back.
            if ((position == 0 && item.isBack) || holder.file.IsFolderRoot())
            {
                ivFlip.Visibility = ViewStates.Invisible;
                if (item.isBack)
                {
                    ivFileIcon.Click += selectItemBack_Click;
                }
            }
            else
            { 
                ivFlip.Visibility = ViewStates.Visible;
                ivFlip.Click += icon_Click;
                ivFileIcon.Click += selectItem_Click;
            }

            // Outside ShowAllFiles the icon no longer selects, though the back row keeps its back
            // handler.
            if (!MainActivity.Instance.ShowAllFiles)
            {
                ivFileIcon.Click -= selectItem_Click;
            }

            // Label: a folder shows fileName, the back row the last segment of its etag, and any
            // other row the last segment of its key, so "docs/a.pdf" shows "a.pdf".
            string[] CustomKey = item.key.Split('/');
            string CustomKeyName = "";
            if (item.IsFolder() && !item.isBack)
            {
                CustomKeyName = item.fileName;
                _folderLevel = item.folderLevel;
            }
            else if (position == 0 && item.isBack)
            {
                // refreshFileShared and Search set the back row's etag to the current level
                // without its trailing slash, so this shows the current folder's name: level
                // "a/b/" gives etag "a/b" and label "b".
                string[] etagSegments = item.etag.Split('/');
                CustomKeyName = etagSegments[etagSegments.Length-1];
                _folderLevel = item.folderLevel;
            }
            else
            {
                CustomKeyName = CustomKey[CustomKey.Length-1];
            }

            // check if the current file item is selected
            if (item.isSelected())
            {
                // A selected row shows the check icon in place of its file or back icon.
                ivFileIcon.SetImageResource(Resource.Drawable.ic_selected);
            }
            else
            {
                if (!item.isBack)
                {
                    ivFileIcon.SetImageResource(item.ImageResourceID(MainActivity.Instance.ShowAllFiles));
                }
                else
                {
                    ivFileIcon.SetImageResource(Resource.Drawable.ic_back);
                }

            }
            view.FindViewById<TextView> (Resource.Id.tv_FileListName).Text = CustomKeyName;

            var date = view.FindViewById<TextView> (Resource.Id.tv_FileListDate);
            // Normal rows show the modified date in ShowAllFiles mode and the share expiry
            // otherwise; the back row hides the date and is padded down instead.
            if (!item.isBack)
            {
                view.FindViewById<TextView> (Resource.Id.tv_FileListName).SetPadding(0, 0, 48, 0);
                date.Visibility = ViewStates.Visible;
                if (MainActivity.Instance.ShowAllFiles)
                {
                    date.Text = "Modificato: " + item.GetDateFromTimeStamp(item.lmtime);
                }
                else
                {
                    date.Text = "Scadenza: " + item.GetDateSharedFromTimeStamp(item.lmtime);
                }
            }
            else
            {
                date.Visibility = ViewStates.Gone;
                view.FindViewById<TextView> (Resource.Id.tv_FileListName).SetPadding(0, 20, 48, 0);
            }
            // Colour and enabled state are reset on every bind because a recycled view may have
            // been greyed out for a locked item.
            view.SetBackgroundColor(new Color(255,255,255));
            //reset enability
            view.Enabled = true;
            ivFlip.Enabled = true;
            if (!item.isBack)
            {
                // A locked row shows the lock message in black in place of the date.
                LockResult lockResult = VerifyIsLocked(item);
                if (lockResult.IsLocked)
                {
                    // A folder is disabled and greyed under any lock except CryptingLock; a locked
                    // file is disabled under every lock type.
                    if (item.IsFolder())
                    {
                        if (lockResult.Type != FileLockType.CryptingLock)
                        {
                            view.Enabled = false;
                            ivFlip.Enabled = false;
                            view.SetBackgroundColor(new Color(211,211,211));
                        }
                        else
                        {
                            //per le lock di cifratura posso accedere al folder ma non posso modificare il cifrato (mantenendo il comportamento attuale)
                            view.Enabled = true;
                            ivFlip.Enabled = false;
                            view.SetBackgroundColor(new Color(255,255,255));
                        }

                    }
                    else
                    {
                        view.Enabled = false;
                        ivFlip.Enabled = false;
                        view.SetBackgroundColor(new Color(211,211,211));
                    }
                    date.SetTextColor(new Color(0,0,0));

                    date.Text = lockResult.Message;
                }
            }
            return view;
        }

        /// <summary>
        /// Sets the menu for item.
        /// </summary>
        /// <param name="menu">Menu.</param>
        /// <param name="file">File.</param>
        private void setMenuForItem(PopupMenu menu, File file)
        {
            // Check the state of the menu items and hide or show on the current File item
            menu.Menu.FindItem(Resource.Id.popup_menu_file_rename_details).SetVisible(false);
            menu.Menu.FindItem(Resource.Id.popup_menu_file_sharing_renew).SetVisible(false);
            menu.Menu.FindItem(Resource.Id.popup_menu_file_sharing_copy_link_details).SetVisible(false);
            menu.Menu.FindItem(Resource.Id.popup_menu_file_sharing_delete_details).SetVisible(false);

            // In ShowAllFiles mode the file actions stay as the menu resource defines them, and
            // Share is offered for files only, not folders.
            if (MainActivity.Instance.ShowAllFiles)
            {
                menu.Menu.FindItem(Resource.Id.popup_menu_file_share).SetVisible(!file.IsFolder());
                return;
            }
            else
            {
                menu.Menu.FindItem(Resource.Id.popup_menu_file_share).SetVisible(false);
            }

            // In the shares list the normal file actions are hidden, and each sharing item appears
            // only when its flag is set in file.Buttons.
            menu.Menu.FindItem(Resource.Id.popup_menu_file_move).SetVisible(false);
            menu.Menu.FindItem(Resource.Id.popup_menu_file_rename).SetVisible(false);
            menu.Menu.FindItem(Resource.Id.popup_menu_file_delete).SetVisible(false);

            if (file.Buttons.HasFlag(FileSharingButtonsEnum.CANCEL))
            {
                // The CANCEL flag reveals the details item, which the popup handler opens as the
                // detail page.
                menu.Menu.FindItem(Resource.Id.popup_menu_file_rename_details).SetVisible(true);
            }

            if (file.Buttons.HasFlag(FileSharingButtonsEnum.LINKCOPY))
            {
                menu.Menu.FindItem(Resource.Id.popup_menu_file_sharing_copy_link_details).SetVisible(true);
            }

            if (file.Buttons.HasFlag(FileSharingButtonsEnum.DELETE))
            {
                menu.Menu.FindItem(Resource.Id.popup_menu_file_sharing_delete_details).SetVisible(true);
            }

            if (file.Buttons.HasFlag(FileSharingButtonsEnum.RENEW))
            {
                menu.Menu.FindItem(Resource.Id.popup_menu_file_sharing_renew).SetVisible(true);
            }
        }

        /// <summary>
        /// Opens the row's popup menu; the row is the icon's parent view and holds the FileHolder
        /// in Tag.
        /// </summary>
        private void icon_Click(object sender, EventArgs e)
        {
            View vParent = (View)((View)sender).Parent;
            // A row that GetView disabled for a lock opens no menu.
            if (!vParent.Enabled)
            {
                return;
            }

            PopupMenu menu = new PopupMenu(_context, (View)sender);
            menu.Inflate(Resource.Menu.popup_menu_file);
            FileHolder holder = (FileHolder)vParent.Tag;

            setMenuForItem(menu, holder.file);
            // Every action first ends multi-select and then goes to EventDelegate or to the
            // sharing helpers below; with no EventDelegate the tap does nothing.
            menu.MenuItemClick +=   (s, a) =>
                {
                    if (EventDelegate != null)
                    {
                        ActionModeFinish();
                        switch (a.Item.ItemId)
                        {
                            // POPUP FILE - CONDIVIDI ITEM
                            case Resource.Id.popup_menu_file_share:
                                EventDelegate.ActionBarComplete = false;
                                EventDelegate.CondividiButtonClick(holder.file);
                                break;
                            // POPUP FILE - ELIMINA ITEM
                            case Resource.Id.popup_menu_file_delete:
                                EventDelegate.EliminaButtonClick(holder.file);
                                break;
                            // POPUP FILE - RINOMINA ITEM
                            case Resource.Id.popup_menu_file_rename:
                                EventDelegate.RinominaButtonClick(holder.file);
                                break;
                            // POPUP FILE - SPOSTA ITEM
                            case Resource.Id.popup_menu_file_move:
                                EventDelegate.SpostaButtonClick(holder.file);
                                break;

                            // POPUP FILE SHARED - DETTAGLI
                            case Resource.Id.popup_menu_file_rename_details:
                                EventDelegate.ActionBarComplete = false;
                                App.CurrentPage = App.CurrentPageEnum.Dettagli;
                                EventDelegate.OpenDetailPage(holder.file, EventDelegate);
                                break;
                            // POPUP FILE SHARED - DELETE
                            case Resource.Id.popup_menu_file_sharing_delete:
                                DeleteSharing(holder.file);
                                break;
                            // POPUP FILE SHARED - DELETE
                            case Resource.Id.popup_menu_file_sharing_delete_details:
                                DeleteSharing(holder.file);
                                break;
                            // POPUP FILE SHARED - COPY LINK
                            case Resource.Id.popup_menu_file_sharing_copy_link_details:
                                EventDelegate.CopyLinkSharingClick(holder.file);
                                break;
                            // POPUP FILE SHARED - CONDIVIDI RINNOVA
                            case Resource.Id.popup_menu_file_sharing_renew:
                                RenewSharing(holder.file);
                                break;
                        }
                    }
                };
            menu.Show();
        }

        /// <summary>
        /// Waits for DeleteSharingClick on a worker thread; only when it returns true is the row
        /// removed and the list and empty view refreshed, on the main thread.
        /// </summary>
        private async void DeleteSharing(File file)
        {
            await Task.Run(()=>
                {
                    if (EventDelegate.DeleteSharingClick(file).Result)
                    {
                        Device.BeginInvokeOnMainThread(() => 
                        { 
                            // Remove file locally and refresh view
                            RootFiles.Remove(file);
                            NotifyDataSetChanged();

                            MainActivity.Instance.setVisibilityEmptyView(Resource.String.shares_empty_view);
                        });
                    }
                });
        }

        /// <summary>
        /// A successful renew reloads the whole list for the current FolderLevel with GetItemList
        /// on the main thread, rather than updating the row in place.
        /// </summary>
        private async void RenewSharing(File file)
        {
            await Task.Run(() =>
                {
                    if (EventDelegate.RenewSharingClick(file).Result)
                    {
                        Device.BeginInvokeOnMainThread(()=>
                            { 
                                new GetItemList(MainActivity.Instance.instanceFragment, MainActivity.Instance, FilePageRenderer.Page)
                                        .Execute(new string[] { MainActivity.Instance.FolderLevel, "" });
                            });
                    }
                });
        }

        /// <summary>
        /// Handles case when user clicks on the icon of an item to select it.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void selectItem_Click(object sender, EventArgs e)
        {
            // A disabled, locked row cannot be selected.
            View vParent = (View)((View)sender).Parent;
            if (!vParent.Enabled)
            {
                return;
            }

            FileHolder holder = (FileHolder)vParent.Tag;
            // The tapped icon and its file are kept in fields because OnAnimationStart, not this
            // handler, swaps the image and toggles the selection.
            ivFlip = (ImageView)sender;

            ivFlip.ClearAnimation();
            ivFlip.Animation = animation1;
            ivFlip.StartAnimation(animation1);
            curFile = holder.file;
        }

        /// <summary>
        /// Sends user back to previous view if back arrow is clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void selectItemBack_Click(object sender, EventArgs e)
        {
            // The back row hands navigation back to the activity.
            MainActivity.Instance.OnBackPressed();
        }

        /// <summary>
        /// Gets the header view.
        /// </summary>
        /// <returns>The header view.</returns>
        /// <param name="position">Position.</param>
        /// <param name="convertView">Convert view.</param>
        /// <param name="parent">Parent.</param>
        public View GetHeaderView(int position, View convertView, ViewGroup parent)
        {
            HeaderViewHolder holder = null;

            if (convertView == null)
            {
                holder = new HeaderViewHolder();
                convertView = _inflater.Inflate(Resource.Layout.header, parent, false);
                holder.HeaderText = convertView.FindViewById<TextView>(Resource.Id.file_header);
                convertView.Tag = holder;
            }
            else
            {
                holder = (HeaderViewHolder)convertView.Tag;
            }

            // The label follows the same folder test as GetHeaderId; the text size is fixed at 12
            // dip.
            holder.HeaderText.Text = (RootFiles[position].IsFolder() ? "CARTELLE" : "FILE");
            holder.HeaderText.SetTextSize(Android.Util.ComplexUnitType.Dip, 12);
            return convertView;
        }

        /// <summary>
        /// Gets the header identifier.
        /// </summary>
        /// <returns>The header identifier.</returns>
        /// <param name="position">Position.</param>
        public long GetHeaderId(int position)
        {
            lock (_lockObj)
            {
                // Folders get id 0 and every other row 1, matching the two labels of
                // GetHeaderView.
                return RootFiles[position].IsFolder() ? 0 : 1;
            }
        }

        /// <summary>
        /// Refreshs user file list.
        /// </summary>
        public void refreshFileShared()
        {
            // Runs the public-shares request synchronously while holding the lock, then replaces
            // RootFiles with the shared files it returns; this method does not notify the list
            // view.
            lock (_lockObj)
            {
                string CurrentFolderLevel = MainActivity.Instance.FolderLevel;
                var blResult = EventDelegate.BLManager.GetListPublicShares();
                RootFiles = EventDelegate.BLManager.Files.GetSharedFiles(blResult.Data);

                string[] CustomKeyParent = CurrentFolderLevel.Split('/');
                // decide back button
                if (CurrentFolderLevel.Length > 0)
                {
                    // Back-row paths from a level such as "a/b/", which splits into a, b and "":
                    // the key drops the segment before last, giving "a/", and the etag drops only
                    // the final slash, giving "a/b". At the root the level is empty and no back
                    // row is made.
                    string backFileShared = CurrentFolderLevel.Substring(0, CurrentFolderLevel.Length - (CustomKeyParent[CustomKeyParent.Length - 2] + "/").Length);
                    string backEtagShared = CurrentFolderLevel.Substring(0, CurrentFolderLevel.Length - (CustomKeyParent[CustomKeyParent.Length - 1] + "/").Length);
                    if (MainActivity.Instance.ShowAllFiles)
                    {
                        // The back row is added only in ShowAllFiles mode and always at position
                        // 0, where GetView looks for it.
                        RootFiles.Insert(0, new File { etag = backEtagShared, key = backFileShared, isBack = true});
                    }
                }
            }
        }

        /// <summary>
        /// The search runs on a worker thread; the rows found replace the adapter's on the main
        /// thread, with the notification. Only the root segment of the folder level is passed as
        /// the search scope.
        /// </summary>
        public async Task Search(string text)
        {
            await Task.Run(() =>
            {
                string CurrentFolderLevel = MainActivity.Instance.FolderLevel;

                // Level "a/b/" passes "a" as the scope; at the root the scope is the empty string.
                var files = EventDelegate.BLManager.CurrentFiles.GetSearchedList(text,MainActivity.Instance.FolderLevel.Split('/')[0]);

                string[] CustomKeyParent = CurrentFolderLevel.Split('/');
                // decide back button
                if (CurrentFolderLevel.Length > 0)
                {
                    // The back row is built as in refreshFileShared: level "a/b/" gives key "a/"
                    // and etag "a/b".
                    string backFileShared = CurrentFolderLevel.Substring(0, CurrentFolderLevel.Length - (CustomKeyParent[CustomKeyParent.Length - 2] + "/").Length);
                    string backEtagShared = CurrentFolderLevel.Substring(0, CurrentFolderLevel.Length - (CustomKeyParent[CustomKeyParent.Length - 1] + "/").Length);
                    if (MainActivity.Instance.ShowAllFiles)
                    {
                        files.Insert(0, new File { etag = backEtagShared, key = backFileShared, isBack = true});
                    }
                }
                Device.BeginInvokeOnMainThread(() => 
                { 
                    lock (_lockObj)
                    {
                        RootFiles = files;
                    }
                    NotifyDataSetChanged(); 
                });
            });
        }

        /// <summary>
        /// The first half's start swaps the image at once, to the file's own icon if it is selected
        /// now and to the check otherwise, then chains the second half.
        /// </summary>
        public void OnAnimationStart(Animation animation)
        {
            if (animation == animation1)
            {
                if (curFile.isSelected())
                {
                    ivFlip.SetImageResource(curFile.ImageResourceID(MainActivity.Instance.ShowAllFiles));
                }
                else
                {
                    ivFlip.SetImageResource(Resource.Drawable.ic_selected);
                }
                ivFlip.ClearAnimation();
                ivFlip.Animation = animation2;
                ivFlip.StartAnimation(animation2);
            }
            else
            {
                // The second half's start commits the flip: the selection is toggled on curFile,
                // then copied to the files_list entry with the same key, or the matching row is
                // added to files_list when it has none. Both lookups go through the activity's
                // FileListAdapter, with _context cast to MainActivity.
                curFile.setSelected(!curFile.isSelected());
                var rowFile = ((MainActivity)_context).FileListAdapter.RootFiles.Where(f => f.key == curFile.key).FirstOrDefault();
                var listedFile = MainActivity.Instance.FileListAdapter.FileListResult.files_list.Where(f=>f.key == curFile.key).FirstOrDefault();
                if (listedFile == null)
                {
                    MainActivity.Instance.FileListAdapter.FileListResult.files_list.Add(rowFile);
                }
                else
                {
                    listedFile.setSelected(curFile.isSelected());
                }
                // Count and action bar are updated only after the selection has changed, since
                // setCount reads the new state.
                setCount();
                SetActionMode();
            }
        }

        public void OnAnimationEnd(Animation animation)
        {
        }

        public void OnAnimationRepeat(Animation animation)
        {
        }

        /// <summary>
        /// Counts up on select and down on deselect, never going below zero.
        /// </summary>
        private void setCount()
        {
            if (curFile.isSelected())
            {
                checkedCount++;
            }
            else
            {
                if (checkedCount != 0)
                {
                    checkedCount--;
                }
            }
        }

        /// <summary>
        /// Ends multi-select when an action bar exists; every popup action calls it first.
        /// </summary>
        public void ActionModeFinish()
        {
            if(ActionMode != null)
                ActionMode.Finish();
        }

        /// <summary>
        /// Used to display Action bar for deleting/moving multiple files.
        /// </summary>
        public void SetActionMode()
        {
            // Share is offered in the action bar only while no selected item is a folder; the
            // selection is read in FileListResult.files_list, as the actions send it, so a folder
            // that a search hides counts too.
            if (checkedCount > 0) // user has selected a file to be deleted/moved
            {
                // Only one action bar is started; later selections reuse it and only change its
                // menu and title.
                if (ActionMode == null) // if getActionMode is null, then user has selected only 1 file to be deleted/moved
                {
                    ActionMode = ((MainActivity)_context).StartActionMode(new ActionModeMultiSelection(_context));
                }
                isActionModeEnabled = true;
                if (((MainActivity)_context).FileListAdapter.FileListResult.files_list.Where(item => item.IsFolder() && item.isSelected()).Count() == 0)
                {
                    ActionMode.Menu.FindItem(Resource.Id.action_multiselect_email).SetVisible(true);
                }
                else
                {
                    ActionMode.Menu.FindItem(Resource.Id.action_multiselect_email).SetVisible(false);
                }
            }
            else if (checkedCount == 0 && ActionMode != null) // user has unselected all files to be deleted/moved
            {
                // Deselecting the last row closes the action bar.
                ActionMode.Finish();
            }

            if (ActionMode != null)
            {
                ActionMode.Title = checkedCount.ToString(); // update title of Action bar to display how many files are selected to be deleted or moved
            }

            // The redraw is posted to the main thread so every row repaints its selected or normal
            // icon.
            Device.BeginInvokeOnMainThread(() => 
            { 
                NotifyDataSetChanged(); 
            });
        }
    }
}
