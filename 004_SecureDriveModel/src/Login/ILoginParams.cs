/*
 * Declares five settable strings; the last three share their names with ILinkingClientParams.
 */
namespace SecureDrive.Model.Login
{
    public interface ILoginParams
    {
        string Username { get; set; }
        string Password { get; set; }
        string Hostname { get; set; }
        string Platform { get; set; }
        string PublicKey { get; set; }
    }
}
