/*
 * Carries the enc_keychain value as a single string.
 */
using System;

namespace SecureDrive.Model.ENC_Keychain
{
    public class ENC_KeychainResult
    {
        public String enc_keychain { get; set; }
    }
}
