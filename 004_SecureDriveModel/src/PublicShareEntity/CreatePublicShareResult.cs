/*
 * Holds the string id returned when a share is created.
 */
namespace SecureDrive.Model.PublicShareEntity
{
    public class CreatePublicShareResult
    {
        public string id { get; set; }
    }
}
