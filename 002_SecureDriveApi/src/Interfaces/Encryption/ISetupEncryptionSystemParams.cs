/*
 * Exposes enc_mk and enc_keychain strings; EncryptionSystemParams implements it.
 */
namespace SecureDrive.Api.Interfaces.Encryption
{
    public interface ISetupEncryptionSystemParams
    {
        string enc_mk { get; set; }
        string enc_keychain { get; set; }
    }
}
