/*
 * Describes one step of a proof path: hash, label, height, plateau flag, pathname, and an optional
 * proxy node with the side it sits on.
 */
using SecureDrive.Model.Proof;

namespace SecureDrive.Model.DownloadToken
{
	public class ProofNode
	{
		public string filehash { get; set; }
		public string label { get; set; }
		public bool isplateau { get; set; }
		public string pathname { get; set; }
		public ProxyNode proxy { get; set; }
		public string proxy_side { get; set; }
		public int height { get; set; }
	}
}
