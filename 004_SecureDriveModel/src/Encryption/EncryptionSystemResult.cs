/*
 * Returns enc_mk and enc_keychain together, both as strings.
 */
using System;

namespace SecureDrive.Model.Encryption
{
	public class EncryptionSystemResult
	{
		public String enc_mk { get; set; }
		public string enc_keychain { get; set; }
	}
}
