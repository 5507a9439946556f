/*
 * Declares one settable int property, Client_Id.
 */
namespace SecureDrive.Model.Link
{
    public interface ILinkingClientResult
    {
        int Client_Id { get; set; }
    }
}
