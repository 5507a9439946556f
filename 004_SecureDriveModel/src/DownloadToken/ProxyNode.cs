/*
 * Holds a proxy node's height, pathname, hash and label, which CreateSkipLists copies into a
 * SkipListNode.
 */
namespace SecureDrive.Model.DownloadToken
{
	public class ProxyNode
	{
		public int height { get; set; }
		public string pathname { get; set; }
		public string filehash { get; set; }
		public string label { get; set; }
	}
}
