/*
 * ConnectedClient describes one client with a commit-in-progress flag, and ConnectedClientList
 * wraps those clients with an optional pending commit number.
 */
namespace SecureDrive.Api.Classes.ConnectedClient
{
    using System.Collections.Generic;
    public class ConnectedClient
    {
        public int id { get; set; }
        public string hostname { get; set; }
        public string platform { get; set; }
        public string status { get; set; }
        public bool commit_in_progress { get; set; }
    }

    public class ConnectedClientList
    {
        public IList<ConnectedClient> connected_clients { get; set; }
        /// <summary>
        /// Nullable int, so it can be absent, unlike the plain ints elsewhere.
        /// </summary>
        public int? pending_commit { get; set; }
    }
}
