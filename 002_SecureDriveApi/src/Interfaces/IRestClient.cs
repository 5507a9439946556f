/*
 * Abstracts HTTP access: asynchronous request execution, plus synchronous download, upload and a
 * raw call.
 */
using SecureDrive.Api.Manager;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace SecureDrive.Api.Interfaces
{
    public interface IRestClient
    {

        Task<RestResponse> Execute(RestRequest request);
        Task<RestResponse<T>> Execute<T>(RestRequest request)
           where T : class;
        bool IgnoreResponseStatusCode { get; set; }
        byte[] DownloadFile(string URL);
        bool UploadFile(string URL, byte[] input, Dictionary<string, string> headers);
        /// <summary>
        /// headers and cookies are passed by ref, so the implementation may replace the caller's
        /// dictionaries; response headers come back as a list of pairs, which allows repeated
        /// names.
        /// </summary>
        string DownloadUrl(string URL, string PostData, string Method, ref Dictionary<string, string> headers, ref Dictionary<string, string> cookies, out HttpStatusCode StatusCode, out List<KeyValuePair<string, string>> responseheaders);
    }
}
