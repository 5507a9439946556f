/*
 * Declares a settable pair of strings, enc_mk and enc_keychain.
 */
namespace SecureDrive.Model.Encryption
{
    public interface ISetupEncryptionSystemParams
    {
        string enc_mk { get; set; }
        string enc_keychain { get; set; }
    }
}
