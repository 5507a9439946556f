/*
 * Contract for a result that carries a challenge_response string.
 */
namespace SecureDrive.Model.Challenge
{
    public interface IChallengeLoginRequestResult
    {
        string challenge_response { get; set; }
    }
}
