/*
 * Replaces the renderer for every Xamarin.Forms TextCell. A cell whose text is null or empty is
 * collapsed: it is hidden, emptied of child views and given zero minimum height and padding, so it
 * takes no room in the list.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportCell(typeof(Xamarin.Forms.TextCell), typeof(SecureDrive.Droid.ImprovedTextCellRenderer))]
namespace SecureDrive.Droid
{
    public class ImprovedTextCellRenderer : TextCellRenderer
    {
        protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, Android.Views.ViewGroup parent, Android.Content.Context context)
        {
            // A recycled view emptied below for an empty-text cell can't show text again, so it is
            // not reused.
            if (convertView != null && convertView.Visibility == ViewStates.Gone)
                convertView = null;

            var cell = base.GetCellCore(item, convertView, parent, context) as Android.Views.ViewGroup;

            // Cells that have text are returned exactly as the base renderer builds them.
            if (string.IsNullOrEmpty((item as Xamarin.Forms.TextCell).Text))
            {
                cell.Visibility = ViewStates.Gone;

                while (cell.ChildCount > 0)
                {
                    cell.RemoveViewAt(0);
                }
                cell.SetMinimumHeight(0);
                cell.SetPadding(0, 0, 0, 0);
            }

            return cell;
        }
    }
}
