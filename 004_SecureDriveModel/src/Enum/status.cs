/*
 * Five account states numbered 0 to 4; WAITING_CONFIRMATION is the default.
 */
namespace SecureDrive.Model.Enum
{
    public enum status
    {
        WAITING_CONFIRMATION,
        WAITING_ENV,
        ACTIVE,
        GRACE,
        SUSPENDED
    }
}
