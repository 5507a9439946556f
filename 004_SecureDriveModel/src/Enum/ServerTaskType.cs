/*
 * Five task kinds; FileLockType declares the same first five names in order, so they share the
 * values 0 to 4.
 */
namespace SecureDrive.Model.Enum
{
    public enum ServerTaskType
    {
        NEW,
        DELETE,
        MOVE,
        RENAME,
        DOWNLOAD
    }
}
