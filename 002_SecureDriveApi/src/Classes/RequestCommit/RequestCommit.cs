/*
 * Input for a commit request, plus the two result shapes: a pending commit id, or a new basis with
 * a timestamp.
 */
using System.Collections.Generic;

namespace SecureDrive.Api.Classes.RequestCommit
{
    using Interfaces;
    public class RequestCommitParams : IRequestCommitInput
    {
        public List<int> achieved_operations { get; set; }
        public string from_basis { get; set; }
    }

    public class RequestCommitPendingResponse
    {
        /// <summary>
        /// An int here, while BasisResponsePendingCommit and GetCommitRecovery use a string
        /// commit_data_id.
        /// </summary>
        public int commit_data_id { get; set; }
    }

    public class RequestCommitSuccessResponse
    {
        public string basis { get; set; }
        public double timestamp { get; set; }
    }
}
