/*
 * Declares an achieved_operations list of ints and a from_basis string.
 */
using System.Collections.Generic;

namespace SecureDrive.Model.RequestCommit
{
    public interface IRequestCommitParams
    {
        List<int> achieved_operations { get; set; }
        string from_basis { get; set; }
    }
}
