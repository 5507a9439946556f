/*
 * Exposes a list of object key strings; EncryptionParams implements it.
 */
using System.Collections.Generic;

namespace SecureDrive.Api.Interfaces.Encryption
{
    public interface IEncryptionInput
    {
        List<string> object_key { get; set; }
    }
}
