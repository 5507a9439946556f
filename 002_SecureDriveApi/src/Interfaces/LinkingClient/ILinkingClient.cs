/*
 * Public key, platform and hostname passed to IApiManager.LinkNewClient.
 */
namespace SecureDrive.Api.Interfaces.LinkingClient
{
    public interface ILinkingClient
    {
        string PublicKey { get; set; }
        string Platform { get; set; }
        string Hostname { get; set; }
    }
}
