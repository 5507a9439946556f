/*
 * Declares three settable strings: PublicKey, Platform and Hostname.
 */
namespace SecureDrive.Model.Link
{
    public interface ILinkingClientParams
    {
        string PublicKey { get; set; }
        string Platform { get; set; }
        string Hostname { get; set; }
    }
}
