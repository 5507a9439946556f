/*
 * Pairs two byte arrays, IVs and DEKs, with no length check between them.
 */
namespace SecureDrive.Model.Encryption
{
	public class IVsDEKs
	{
		public byte[] IVs { get; set; }
		public byte[] DEKs { get; set; }
	}
}
