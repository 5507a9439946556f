/*
 * Holds one integer Count as a plain result with no behavior.
 */
using SecureDrive.Model;

namespace SecureDrive.Model.File
{
    public class FileCountResult
    {
        public int Count { get; set; }
    }
}
