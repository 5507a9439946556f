/*
 * Platform contract for checking whether a network is detected.
 */
namespace SecureDrive
{
    public interface IConnectionManager
    {
        bool DetectNetwork();
    }
}
