/*
 * Pairs a basis string with a double timestamp; no behavior.
 */
namespace SecureDrive.Model.RequestCommit
{
    public class RequestCommitSuccessResult
    {
        public string basis { get; set; }
        public double timestamp { get; set; }
    }
}
