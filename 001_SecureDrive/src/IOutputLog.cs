/*
 * Declares a log sink that takes one string per call.
 */
namespace SecureDrive
{
    public interface IOutputLog
    {
        void WriteLine(string log);
    }
}
