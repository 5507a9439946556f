/*
 * Old and new password strings for either ChangePassword overload.
 */
namespace SecureDrive.Api.Interfaces.Password
{
    public interface IPasswordChangeInput
    {
        string old_password { get; set; }
        string new_password { get; set; }
    }
}
