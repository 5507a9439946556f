/*
 * Username and password for IApiManager.Login; LoginParams implements it.
 */
namespace SecureDrive.Api.Interfaces.Login
{
    public interface ILoginParams
    {
        string Username { get; set; }
        string Password { get; set; }
    }
}
