namespace SecureDrive.Model.Enum
{
    /// <summary>
    /// PARENT is the one lock type with no matching ServerTaskType value.
    /// </summary>
    public enum FileLockType
    {
        NEW,
        DELETE,
        MOVE,
        RENAME,
        DOWNLOAD,
        PARENT
    }
}
