/*
 * Six sharing states; UNSHARED comes first, so it is 0 and the default.
 */
namespace SecureDrive.Model.Enum
{
    public enum FileSharingStatusEnum
    {
        UNSHARED,
        DELETED,
        MODIFIED,
        CRYPTEDOK,
        EXPIRED,
        UNCRYPTEDOK
    }
}
