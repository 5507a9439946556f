/*
 * Returns a request id with the basis and timestamp of the last commit.
 */
using System;

namespace SecureDrive.Model.DeclaredRequest
{
	public class DeclaredRequestResult
	{
		public int request_id { get; set; }
        public string last_commit_basis { get; set; }
        public DateTime Last_commit_ts { get; set; }
    }
}
