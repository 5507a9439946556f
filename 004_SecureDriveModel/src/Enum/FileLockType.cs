namespace SecureDrive.Model.Enum
{
    /// <summary>
    /// PARENT and CryptingLock have no matching ServerTaskType value; File.IsLocked never gives CryptingLock.
    /// </summary>
    public enum FileLockType
    {
        NEW,
        DELETE,
        MOVE,
        RENAME,
        DOWNLOAD,
        PARENT,
        CryptingLock
    }
}
