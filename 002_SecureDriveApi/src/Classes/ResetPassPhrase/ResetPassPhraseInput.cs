/*
 * Carries one enc_mk string for IApiManager.ResetPassPhrase.
 */
using SecureDrive.Api.Interfaces.ResetPassPhrase;

namespace SecureDrive.Api.Classes.ResetPassPhrase
{
    public class ResetPassPhraseInput : IResetPassPhraseInput
    {
        public string enc_mk { get; set; }
    }
}
