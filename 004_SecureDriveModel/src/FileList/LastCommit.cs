/*
 * Carries a basis string, a numeric date and the client, the same shape as BasisResponse.
 */
using SecureDrive.Model.ClientList;

namespace SecureDrive.Model.FileList
{
	public class LastCommit
	{
		public string basis { get; set; }
		public double date { get; set; }
		public Client client { get; set; }
	}
}
