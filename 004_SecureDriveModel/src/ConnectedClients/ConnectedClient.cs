/*
 * Describes a connected client. Unlike Client, its status is a plain string rather than an enum.
 */
using System;

namespace SecureDrive.Model.ConnectedClients
{
	public class ConnectedClient
	{
		public int id { get; set; }
		public String hostname { get; set; }
		public String platform { get; set; }
        public String status { get; set; }
		public bool commit_in_progress { get; set; }
	}
}
