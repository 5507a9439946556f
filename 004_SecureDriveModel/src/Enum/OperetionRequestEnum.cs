/*
 * Three request kinds numbered 0 to 2; PUT is the default value.
 */
namespace SecureDrive.Model.Enum
{
    public enum OperetionRequestEnum
    {
        PUT,
        COPY,
        DELETE
    }
}
