/*
 * Concrete inputs for listing files by path and depth, for linking a client with its public key,
 * platform and hostname, and for logging in with a username and password; each class only
 * implements its interface.
 */
using SecureDrive.Api.Interfaces.FileList;
using SecureDrive.Api.Interfaces.Login;
using SecureDrive.Api.Interfaces.LinkingClient;

namespace SecureDrive.Api.Classes.Input
{
    public class FileListParams : IFileListParams
    {
        public string path { get; set; }
        public int depth { get; set; }
    }

    public class LinkingClient : ILinkingClient
    {
        public string PublicKey { get; set; }
        public string Platform { get; set; }
        public string Hostname { get; set; }
    }

    public class LoginParams : ILoginParams
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
