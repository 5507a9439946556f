/*
 * Implements ILoginChallenge, so it can be passed wherever that interface is expected.
 */
using SecureDrive.Api.Interfaces.LoginChallenge;

namespace SecureDrive.Api.Classes
{
    public class ChallengeResponse : ILoginChallenge
    {
        public string challenge_response { get; set; }
    }
}
