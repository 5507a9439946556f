namespace SecureDrive.Api.Interfaces
{
    using System.Collections.Generic;
    public interface IRequestCommitInput
    {
        List<int> achieved_operations { get; set; }
        string from_basis { get; set; }
    }
}
