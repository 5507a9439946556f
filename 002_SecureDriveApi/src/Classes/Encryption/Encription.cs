/*
 * Input holders for encryption calls: a list of object key strings, and the enc_mk and
 * enc_keychain strings, each class implementing its matching interface.
 */
namespace SecureDrive.Api.Classes.Encryption
{
    using System.Collections.Generic;
    using Interfaces.Encryption;

    public class EncryptionParams : IEncryptionInput
    {
        public List<string> object_key { get; set; }
    }

    public class EncryptionSystemParams : ISetupEncryptionSystemParams
    {
        public string enc_mk { get; set; }
        public string enc_keychain { get; set; }
    }
}
