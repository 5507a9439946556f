/*
 * Declares the settable strings old_password and new_password.
 */
namespace SecureDrive.Model.Password
{
    public interface IChangePasswordParams
    {
        string old_password { get; set; }
        string new_password { get; set; }
    }
}
