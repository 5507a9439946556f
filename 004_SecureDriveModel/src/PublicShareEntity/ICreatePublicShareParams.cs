/*
 * Declares pathname and sharing_password strings and a long duration.
 */
namespace SecureDrive.Model.PublicShareEntity
{
    public interface ICreatePublicShareParams
    {
        string pathname { get; set; }
        string sharing_password { get; set; }
        long duration { get; set; }
    }
}
