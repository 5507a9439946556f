using Android.Widget;

namespace SecureDrive.Droid
{
    /// <summary>
    /// The text of a sticky section header, kept in the header view's Tag.
    /// </summary>
    public class HeaderViewHolder : Java.Lang.Object
    {
        public TextView HeaderText;
    }
}
