/*
 * A single enc_mk string taken by IApiManager.ResetPassPhrase.
 */
namespace SecureDrive.Api.Interfaces.ResetPassPhrase
{
    public interface IResetPassPhraseInput
    {
        string enc_mk { get; set; }
    }
}
