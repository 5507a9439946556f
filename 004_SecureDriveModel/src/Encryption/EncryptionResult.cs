/*
 * Maps string keys to IVsDEKs entries, each holding IVs and DEKs byte arrays.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.Encryption
{
	public class EncryptionResult
	{
		public Dictionary<string, IVsDEKs> IVs_DEKs { get; set; }
	}
}
