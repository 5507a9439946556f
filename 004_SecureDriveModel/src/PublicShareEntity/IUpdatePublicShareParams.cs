/*
 * Has the same properties as ICreatePublicShareParams, plus a shared_enc_dek string.
 */
namespace SecureDrive.Model.PublicShareEntity
{
    public interface IUpdatePublicShareParams
    {
        string pathname { get; set; }
        string sharing_password { get; set; }
        string shared_enc_dek { get; set; }
        long duration { get; set; }
    }
}
