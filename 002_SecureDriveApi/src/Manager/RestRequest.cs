using System.Collections.Generic;

namespace SecureDrive.Api.Manager
{
    /// <summary>
    /// One HTTP request for IRestClient.Execute; PostData is serialised to JSON as the body.
    /// </summary>
    public class RestRequest
    {
        public string Url { get; set; }
        public Method Method { get; set; }
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Cookies { get; set; } = new Dictionary<string, string>();
        public object PostData { get; set; }
    }

    /// <summary>
    /// Status, headers and raw body of a reply.
    /// </summary>
    public class RestResponse
    {
        public List<KeyValuePair<string, string>> Headers { get; set; }
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string ResponseString { get; set; }
    }

    public class RestResponse<T> : RestResponse where T : class
    {
    }
}
