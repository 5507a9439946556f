/*
 * Declares one settable enc_mk string, a name that ISetupEncryptionSystemParams also uses.
 */
namespace SecureDrive.Model.ResetPassPhrase
{
    public interface IResetPassPhraseParams
    {
        string enc_mk { get; set; }
    }
}
