/*
 * Data holders for a basis string with a double date and its connected client, or for a pending
 * commit id.
 */
using SecureDrive.Api.Classes.ClientList;

namespace SecureDrive.Api.Classes.Basis
{
    public class BasisResponse
    {
        public string basis { get; set; }
        public double date { get; set; }
        public ConnectedClient.ConnectedClient client { get; set; }

    }

    public class BasisResponsePendingCommit
    {
        public string commit_data_id { get; set; }
    }
}
