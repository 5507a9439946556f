/*
 * Holds one integer, commit_data_id, as a plain result with no behavior.
 */
namespace SecureDrive.Model.RequestCommit
{
    public class RequestCommitPendingResult
    {
        public int commit_data_id { get; set; }
    }
}
