using System.Net;

namespace SecureDrive.BL.Interfaces
{
    /// <summary>
    /// Outcome of a BLManager call; Result is null while nothing is known.
    /// </summary>
    public interface IBLResult
    {
        bool? Result { get; set; }
        string Message { get; set; }
        HttpStatusCode ResponseHttpStatusCode { get; set; }
    }

    public interface IBLResult<T> : IBLResult
    {
        T Data { get; set; }
    }
}
