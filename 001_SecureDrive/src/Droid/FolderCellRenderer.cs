/*
 * Renders each FolderCell with the FolderRowViewTablet layout. The row shows the folder icon and
 * the name and date copied from the cell's labels, and its content is shifted sideways by the cell
 * view's TranslationX.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportCell(typeof(SecureDrive.FolderCell), typeof(SecureDrive.Droid.FolderCellRenderer))]
namespace SecureDrive.Droid
{
    public class FolderCellRenderer : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, Android.Views.ViewGroup parent, Android.Content.Context context)
        {
            var temp = (FolderCell)item;
            var view = convertView;

            // A recycled view is reused only if it has a FolderImage, which tells this layout
            // apart from others; otherwise a fresh row is inflated.
            ImageView image = view?.FindViewById<ImageView>(Resource.Id.FolderImage);
            if (image == null)
            {
                view = (context as Android.App.Activity).LayoutInflater.Inflate(Resource.Layout.FolderRowViewTablet, null);
                image = view.FindViewById<ImageView>(Resource.Id.FolderImage);
            }

            TextView FolderText = view.FindViewById<TextView>(Resource.Id.FolderText);
            TextView updateTextView = view.FindViewById<TextView>(Resource.Id.UpdateText);
            Android.Widget.RelativeLayout layout = view.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.primoPlusSeconda);

            // The bitmap behind the previous image is disposed before the folder icon replaces it,
            // and the using block disposes the drawable wrapper as well.
            if (image.Drawable != null)
            {
                using (var bitmapDrawable = image.Drawable as BitmapDrawable)
                {
                    if (bitmapDrawable != null && bitmapDrawable.Bitmap != null)
                    {
                        bitmapDrawable.Bitmap.Dispose();
                    }
                }
            }
            image.SetImageResource(Resource.Drawable.folder);

            FolderText.Text = temp.nameLabel.Text;
            updateTextView.Text = temp.dataLabel.Text;
            // Mirrors the Forms view's horizontal offset, so moving the cell sideways moves the
            // native row by the same amount.
            layout.SetX((float)temp.View.TranslationX);
            return view;
        }

    }
}
