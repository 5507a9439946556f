/*
 * Result is a nullable bool, so it has a third, unset state; the generic form adds typed
 * ResponseData.
 */
using System.Net;

namespace SecureDrive.Api.Interfaces
{

    public interface IApiResult
    {
        bool? Result { get; set; }
        string Message { get; set; }
        HttpStatusCode ResponseHttpStatusCode { get; set; }
    }

    public interface IApiResult<T> : IApiResult
    {
        T ResponseData { get; set; }
    }
}
