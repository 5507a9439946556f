/*
 * Drives the contextual action bar for multi-selection in MainActivity's file list; owner is cast
 * to MainActivity everywhere, so it must be one. Creating the mode adds send, delete and move
 * actions. Tapping one hands the selected files to MainActivity.EventDelegate and then finishes
 * the mode. Finishing runs OnDestroyActionMode, which clears every selection flag and detaches the
 * mode from the adapter.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using SecureDrive.Model.FileList;
using System.Linq;
using Java.Lang;

namespace SecureDrive.Droid
{
    public class ActionModeMultiSelection : Java.Lang.Object, ActionMode.ICallback
    {
        Context owner;

        public ActionModeMultiSelection(Context owner)
        {
            this.owner = owner;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            // All three actions use ShowAsAction.Always, so they always appear in the bar as
            // icons.
            menu.Add(0, Resource.Id.action_multiselect_email, 0, Resource.String.action_multiselect_email).SetIcon(Resource.Drawable.send).SetShowAsAction(ShowAsAction.Always);
            menu.Add(0, Resource.Id.action_multiselect_delete, 1, Resource.String.action_multiselect_delete).SetIcon(Resource.Drawable.delete).SetShowAsAction(ShowAsAction.Always);
            menu.Add(0, Resource.Id.action_multiselect_move, 2, Resource.String.action_multiselect_move).SetIcon(Resource.Drawable.move).SetShowAsAction(ShowAsAction.Always);

            // E-mail is hidden once any selected item is a folder; FileListAdapter.SetActionMode
            // sets it again as the selection changes.
            if(((MainActivity)owner).FileListAdapter.FileListResult.files_list.Where(item => item.IsFolder() && item.isSelected()).Count() == 0)
            {
                menu.FindItem(Resource.Id.action_multiselect_email).SetVisible(true);
            }
            else
            {
                menu.FindItem(Resource.Id.action_multiselect_email).SetVisible(false);
            }
            return true;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // Returning false tells Android the menu was not changed, so the visibility set in
            // OnCreateActionMode stays as it is.
            return false;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            var main = (MainActivity)owner;

            if (main.EventDelegate != null)
            {
                var fla = main.FileListAdapter;
                // The selection is copied to a list before the handler runs, so the handler
                // receives a fixed set.
                var selItems = fla.FileListResult.files_list.Where(file => file.isSelected()).ToList();

                switch (item.ItemId)
                {
                    case Resource.Id.action_multiselect_email:
                        main.EventDelegate.SendEmailAttachmentsButtonClick(selItems);
                        break;
                    case Resource.Id.action_multiselect_delete:
                        main.EventDelegate.EliminaFilesButtonClick(selItems);
                        break;
                    case Resource.Id.action_multiselect_move:
                        main.EventDelegate.SpostaFilesButtonClick(selItems);
                        break;
                    default:
                        break;
                }
                fla.NotifyDataSetChanged();
            }

            // The mode is finished even when no EventDelegate is set, so the selection is cleared
            // in every case.
            mode.Finish();
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            FileListAdapter adapter = ((MainActivity)owner).FileListAdapter;

            //Ho deselezionato tutto e chiudo l'actionMode
            if (!adapter.isActionModeEnabled)
                return;

            // Dropping the flag and the ActionMode reference last makes any later destroy call
            // stop at the guard above.
            adapter.checkedCount = 0;
            adapter.FileListResult.files_list.ToList().ForEach(f => f.setSelected(false));
            adapter.NotifyDataSetChanged();
            adapter.isActionModeEnabled = false;
            adapter.ActionMode = null;
        }
    }
}
