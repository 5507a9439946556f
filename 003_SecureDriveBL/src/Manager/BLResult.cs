/*
 * Carries an operation's outcome as a nullable flag, a message and an HTTP status code; the
 * generic subclass adds a typed payload.
 */
using System.Net;
using SecureDrive.BL.Interfaces;

namespace SecureDrive.BL.Manager
{
    class BLResult : IBLResult
    {
        public bool? Result { get; set; }
        public string Message { get; set; }
        public HttpStatusCode ResponseHttpStatusCode { get; set; }

        public BLResult()
        {
            Message = string.Empty;
            // Null marks an outcome not yet set.
            Result = null;
        }
    }
    class BLResult<T> : BLResult, IBLResult<T>
    {
        public T Data { get; set; }
    }
}
