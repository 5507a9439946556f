/*
 * Contract for login challenge request parameters: a username and a client number.
 */
namespace SecureDrive.Model.Challenge
{
    public interface IChallengeLoginRequestParam
    {
        string Username { get; set; }

        int ClientID { get; set; }
    }
}
