/*
 * Holds old and new password strings, implementing IPasswordChangeInput for ChangePassword.
 */
namespace SecureDrive.Api.Classes.Password
{
    using Interfaces.Password;

    public class ChangePasswordParams : IPasswordChangeInput
    {
        public string old_password { get; set; }
        public string new_password { get; set; }
    }
}
