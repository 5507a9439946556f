/*
 * Holds the name, icon and date views of one file row so they are looked up only once, and fills
 * all three in one Update call, prefixing the date with "Modificato: ". It derives from
 * Java.Lang.Object so it can be stored in a view's Tag.
 */
using Android.Widget;
using Java.Lang;

namespace SecureDrive.Droid
{
    public class FileListRowViewHolder : Java.Lang.Object
    {
        public ImageView ImageView { get; private set; }
        public TextView TextView { get; private set; }
        public TextView UpdateDateView { get; private set; }

        public FileListRowViewHolder(TextView textView, ImageView imageView, TextView updateDateView)
        {
            TextView = textView;
            ImageView = imageView;
            UpdateDateView = updateDateView;
        }
        public void Update(string fileName, int fileImageResourceId, string updateDate)
        {
            TextView.Text = fileName;
            ImageView.SetImageResource(fileImageResourceId);
            UpdateDateView.Text = "Modificato: " + updateDate;
        }

    }
}
