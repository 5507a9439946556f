/*
 * Lists connected clients plus a nullable pending_commit number, which stays null when not set.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.ConnectedClients
{
	public class ConnectedClientListResult
	{
		public List<ConnectedClient> connected_clients { get; set; }
		public int? pending_commit { get; set; }
	}
}
