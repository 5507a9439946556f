/*
 * Contract for sending a challenge response as bytes along with the client number.
 */
namespace SecureDrive.Model.Challenge
{
    public interface IChallengeLoginResponseParam
    {
        int ClientID { get; set; }

        byte[] Challege_Response { get; set; }
    }
}
