/*
 * Carries only the identifier of commit data, as a string.
 */
namespace SecureDrive.Model.Basis
{
	public class BasisResponsePendingCommit
	{
		public string commit_data_id { get; set; }
	}
}
