using SecureDrive.Model.FileList;

namespace SecureDrive.Droid
{
    /// <summary>
    /// The file shown by a row of the file list, kept in the row's Tag.
    /// </summary>
    public class FileHolder : Java.Lang.Object
    {
        public File file;
    }
}
