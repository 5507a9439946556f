/*
 * Holds the challenge_response string returned for a login challenge request.
 */
namespace SecureDrive.Model.Challenge
{
	public class ChallengeLoginRequestResult : IChallengeLoginRequestResult
	{
		public string challenge_response { get; set; }
	}
}
