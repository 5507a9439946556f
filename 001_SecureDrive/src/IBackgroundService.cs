/*
 * Background service contract: process its queue, or stop and serialize.
 */
namespace SecureDrive
{
    public interface IBackgroundService
    {
        void ProcessQueue();
        void StopAndSerialize();
    }

}
