/*
 * Holds an API call's outcome: a nullable success flag, a message defaulting to empty, the HTTP
 * status, and typed response data in the generic subclass.
 */
using System.Net;
using SecureDrive.Api.Interfaces;

namespace SecureDrive.Api.Manager
{
    /// <summary>
    /// Outcome of one ApiManager call.
    /// </summary>
    public class ApiResult : IApiResult
    {
        public bool? Result { get; set; }
        public string Message { get; set; } = "";
        public HttpStatusCode ResponseHttpStatusCode { get; set; }
    }

    public class ApiResult<T> : ApiResult, IApiResult<T>
    {
        public T ResponseData { get; set; }
    }
}
