/*
 * Carries a basis string with its numeric date and the client it refers to.
 */
using SecureDrive.Model.ClientList;

namespace SecureDrive.Model.Basis
{
	public class BasisResponse
	{
		public string basis { get; set; }
		public double date { get; set; }
		public Client client { get; set; }
	}
}
