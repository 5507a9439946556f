/*
 * Declares a contract whose object_key is a settable list of strings.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.Encryption
{
    public interface IEncryptionParams
    {
        List<string> object_key { get; set; }
    }
}
