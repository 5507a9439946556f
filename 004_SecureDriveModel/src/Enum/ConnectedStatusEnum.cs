/*
 * Three connection states; CONNECTED is 0 and so the enum's default.
 */
namespace SecureDrive.Model.Enum
{
    public enum ConnectedStatusEnum
    {
        CONNECTED,
        DISCONNECTED,
        ERROR
    }
}
