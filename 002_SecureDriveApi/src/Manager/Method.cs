/*
 * HTTP verb choices, numbered explicitly from 0 to 3.
 */
namespace SecureDrive.Api.Manager
{
    public enum Method
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3
    }
}
