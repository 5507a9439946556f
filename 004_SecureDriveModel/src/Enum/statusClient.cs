/*
 * Two client states; UNLINKED is 0 and so the default value.
 */
namespace SecureDrive.Model.Enum
{
    public enum statusClient
    {
        UNLINKED,
        LINKED
    }
}
