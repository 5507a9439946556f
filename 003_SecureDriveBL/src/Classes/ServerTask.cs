using System.Collections.Generic;
using Newtonsoft.Json;

namespace SecureDrive.BL.Classes
{
    /// <summary>
    /// One user action on the queue (upload, delete, move, rename) and the progress of its
    /// operations; the same instance is shared by the list and by each of its nodes.
    /// </summary>
    [JsonObject(IsReference = true)]
    public class ServerTask
    {
        public string Path { get; set; }
        public Model.Enum.ServerTaskType Type { get; set; }
        public int OperationTotal { get; set; }
        public int ProcessedOperations { get; set; }
        public List<int> KeysToCommit { get; set; }
        public List<int> KeysInError { get; set; }

        public ServerTask()
        {
            KeysToCommit = new List<int>();
            KeysInError = new List<int>();
        }
    }

    /// <summary>
    /// Kind of a queued node; COMMIT marks where the achieved operations are committed.
    /// </summary>
    public enum OperationType
    {
        NEWFILE,
        DOWNLOAD,
        DELETE,
        COPY,
        COMMIT
    }
}
