/*
 * Describes one client: numeric id, hostname, platform, a statusClient value, and whether a commit
 * is in progress.
 */
using System;

using SecureDrive.Model.Enum;

namespace SecureDrive.Model.ClientList
{
	public class Client
	{
        public int id { get; set; }
        public String hostname { get; set; }
        public String platform { get; set; }
        public statusClient status { get; set; }

        public Boolean commit_in_progress { get; set; }
    }
}
