/*
 * Extension helpers: one gets a LayoutInflater from a Context, and the others classify a
 * FileSystemInfo by its attributes.
 */
using System.IO;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace SecureDrive.Droid
{
    public static class Helpers
    {
        /// <summary>
        /// Gets the LayoutInflater from the given context.
        /// </summary>
        public static LayoutInflater GetLayoutInflater(this Context context)
        {
            return context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
        }

        /// <summary>
        /// Each check below returns false for a null or nonexistent entry, so IsFile is not simply
        /// the negation of IsDirectory: a missing path is neither.
        /// </summary>
        public static bool IsDirectory(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
            {
                return false;
            }
            return (fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }

        public static bool IsFile(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
            {
                return false;
            }
            return !fsi.IsDirectory();
        }

        /// <summary>
        /// An entry counts as visible when its Hidden attribute is clear.
        /// </summary>
        public static bool IsVisible(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
            {
                return false;
            }
            return (fsi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden;
        }
    }
}
