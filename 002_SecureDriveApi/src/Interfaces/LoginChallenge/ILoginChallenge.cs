/*
 * A single challenge_response string, passed to ClientLoginChallengeResponse.
 */
namespace SecureDrive.Api.Interfaces.LoginChallenge
{
    public interface ILoginChallenge
    {
        string challenge_response { get; set; }
    }
}
