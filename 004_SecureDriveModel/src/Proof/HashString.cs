/*
 * Delegate type for any method mapping one string to another string.
 */
namespace SecureDrive.Model.Proof
{
    public delegate string HashString(string textToHash);
}
