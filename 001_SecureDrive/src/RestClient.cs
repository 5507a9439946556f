/*
 * Sends HTTP requests synchronously and reports their status, headers and body to callers, with
 * each method building its own HttpClient. Execute serializes a request's post data to JSON and
 * passes URL, method, headers and cookies to DownloadUrl, then wraps the outcome in an already
 * completed task. The generic Execute reuses it and copies the fields across. DownloadFile and
 * UploadFile move raw bytes with GET and PUT. Every call blocks on .Result, so the network work is
 * finished before any returned task exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SecureDrive.Api.Interfaces;
using SecureDrive.Api.Manager;
using Newtonsoft.Json;

namespace SecureDrive
{
    public class RestClient : IRestClient
    {
        public bool IgnoreResponseStatusCode {get;set;}
        public Task<RestResponse> Execute(RestRequest request)
        {
            var headers = request.Headers;
            var cookies = request.Cookies;
            // Null post data stays null rather than becoming the JSON text "null", so DownloadUrl
            // then sends an empty body for POST and PUT.
            string PostData=null;
            if (request.PostData!=null)
            {
                PostData=JsonConvert.SerializeObject(request.PostData);
            }
            // The method is passed as its enum name and DownloadUrl upper-cases it before
            // matching; the ref dictionaries are only read there, never replaced.
            var response=DownloadUrl(request.Url,PostData,request.Method.ToString(),ref headers,ref cookies,out System.Net.HttpStatusCode status,out List<KeyValuePair<string,string>> respheaders);
            if (status!=System.Net.HttpStatusCode.OK)
            {
                Debugger.Break();
            }
            // Task.FromResult wraps a result that is already complete, because DownloadUrl
            // returned before this line.
            return Task.FromResult(new RestResponse (){ Headers=respheaders,StatusCode=status,ResponseString=response});
        }

        public Task<RestResponse<T>> Execute<T>(RestRequest request) where T : class
        {
            // Blocks on the non-generic Execute, then copies its headers, status and raw response
            // text into the typed response.
            var RestResponse=this.Execute(request).Result;
            RestResponse<T> result=new RestResponse<T>();
            result.Headers=RestResponse.Headers;
            result.StatusCode=RestResponse.StatusCode;
            result.ResponseString=RestResponse.ResponseString;
            return Task.FromResult(result);
        }

        public  byte[] DownloadFile(string Url)
        {
            try
            {
                var httpClient = new HttpClient();

                // Blocks until the whole body is in memory; a non-success status makes
                // GetByteArrayAsync throw, which lands in the catch below.
                return httpClient.GetByteArrayAsync(Url).Result;
            }
            catch(Exception ex)
            {
                // Any failure is logged to the console and reported as null, so callers must check
                // for null instead of catching.
                System.Console.WriteLine("Http DownloadFile exception: "+ex.ToString());
                return null;
            }
        }

        public  bool UploadFile(string URL,byte[] input,Dictionary<string,string> headers)
        {
            try
            {
                var httpcH=new HttpClientHandler ();
                // Redirects are handed back instead of followed and the body is left compressed,
                // each only where the handler supports that setting.
                if (httpcH.SupportsRedirectConfiguration) httpcH.AllowAutoRedirect=false;
                if (httpcH.SupportsAutomaticDecompression) httpcH.AutomaticDecompression=System.Net.DecompressionMethods.None;
                HttpClient httpClient = new HttpClient(httpcH);
               

                // A null input is sent as an empty body.
                var bytearraycontent = new ByteArrayContent (input ?? new byte[0]);

                foreach(var header in headers)
                {
                   // Matching ignores case. Content-Type and Content-MD5 are content headers,
                   // which HttpClient rejects on DefaultRequestHeaders, so they are set on the
                   // body. The MD5 value must be Base64 text; bad Base64 throws FormatException,
                   // which the outer catch logs and rethrows.
                   switch  (header.Key.ToLower())
                    {
                        case "content-type":
                        bytearraycontent.Headers.ContentType=new MediaTypeHeaderValue(header.Value);
                        break;

                        case "content-md5":
                        bytearraycontent.Headers.ContentMD5=Convert.FromBase64String(header.Value);
                        break;

                        default:
                        httpClient.DefaultRequestHeaders.Add(header.Key,header.Value);
                        break;
                    }
                }
                // These are added after the caller's headers, and Add appends, so a
                // caller-supplied Accept ends up carrying both values.
                httpClient.DefaultRequestHeaders.Add("Connection","keep-alive");
                httpClient.DefaultRequestHeaders.Add("Accept","text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");

                var response=httpClient.PutAsync(URL,bytearraycontent).Result;

                try
                {
                    return string.IsNullOrWhiteSpace(response.Content.ReadAsStringAsync().Result);
                }
                catch(Exception ex)
                {
                    System.Console.WriteLine("Unable to read http resp content: "+ex.ToString());
                }
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Http UploadFile exception: "+ex.ToString());
                throw;
            }
        }

        public string DownloadUrl(string URL,string PostData,string Method,ref Dictionary<string,string> headers,ref Dictionary<string,string> cookies,out System.Net.HttpStatusCode StatusCode,out List<KeyValuePair<string,string>> responseheaders)
        {
            // These defaults apply until a response arrives; every exception is rethrown, so
            // callers only read these after a real response.
            StatusCode=System.Net.HttpStatusCode.NotImplemented;
            responseheaders=new List<KeyValuePair<string, string>>();
            try
            {
                // UseCookies makes the handler send its CookieContainer. With AllowAutoRedirect
                // off, a 3xx comes back to the caller with its Location header among the response
                // headers.
                HttpClientHandler httpcH=new HttpClientHandler(){ UseCookies=true,AllowAutoRedirect=false};
                HttpClient httpClient = new HttpClient(httpcH);
                bool content_encoding_set_gzip=false;
                bool content_encoding_set_defl=false;
                if (headers!=null)
                {
                    // A Content-Encoding entry is never sent; its value only selects response
                    // decompression. For "gzip, deflate" both flags are set and both methods are
                    // enabled, and for "gzip" only GZip is. Every other header goes straight to
                    // DefaultRequestHeaders. The handler is configured here, before the first
                    // request is sent.
                    foreach (var header in headers)
                    {
                        if (header.Key.ToLower()=="content-encoding")
                        {
                            if (header.Value.ToLower().Contains("gzip")) content_encoding_set_gzip=true;
                            if (header.Value.ToLower().Contains("deflate")) content_encoding_set_defl=true;
                        }
                        else
                            httpClient.DefaultRequestHeaders.Add(header.Key,header.Value);
                    }
                }
                if (httpcH.SupportsAutomaticDecompression )
                {
                    if (content_encoding_set_gzip && content_encoding_set_defl) httpcH.AutomaticDecompression=DecompressionMethods.GZip|DecompressionMethods.Deflate;
                    else if (content_encoding_set_defl) httpcH.AutomaticDecompression=DecompressionMethods.Deflate;
                    else if (content_encoding_set_gzip) httpcH.AutomaticDecompression=DecompressionMethods.GZip;
                }

                // A relative or malformed URL throws UriFormatException, which the outer catch
                // logs and rethrows.
                Uri uri=new Uri(URL);

                if (cookies!=null)
                {
                    foreach (var cookie in cookies)
                    {
                       // Each cookie has no domain of its own and takes it from the request URI.
                       httpcH.CookieContainer.Add(uri, new Cookie(cookie.Key,cookie.Value));
                    }
                }
                System.Net.Http.HttpResponseMessage httpresponse;
                // Upper-casing makes the match case-insensitive, so a name such as "Post" matches
                // "POST". An unknown method throws NotImplementedException, which is logged and
                // rethrown.
                switch (Method=Method.ToUpper())
                {
                    case "GET":
                        httpresponse = httpClient.GetAsync(uri).Result;
                        break;
                    case "POST":
                        // PostData is sent as UTF-8 JSON. Execute leaves it null when the request
                        // has no post data, and then the body is empty.
                        httpresponse = httpClient.PostAsync(uri, new StringContent(PostData ?? "", Encoding.UTF8, "application/json")).Result;
                        break;
                    case "DELETE":
                        httpresponse=httpClient.DeleteAsync(uri).Result;
                        break;
                    case "PUT":
                        httpresponse = httpClient.PutAsync(uri, new StringContent(PostData ?? "", Encoding.UTF8, "application/json")).Result;
                        break;
                    default:
                        throw new NotImplementedException("Http Method: "+Method);
                }

                StatusCode=httpresponse.StatusCode;
                // A response whose reason phrase is exactly "Temporary Redirect" is reported as
                // 307, whatever its numeric code.
                if (httpresponse.ReasonPhrase=="Temporary Redirect") StatusCode=HttpStatusCode.TemporaryRedirect;
                    
                // Only response headers are copied, not content headers such as Content-Type. A
                // header holding values a and b yields two pairs with the same key.
                foreach(KeyValuePair<string,IEnumerable<string>> kvp in httpresponse.Headers)
                {
                    foreach (var value in kvp.Value)
                    {
                        responseheaders.Add(new KeyValuePair<string,string>(kvp.Key,value));
                    }
                }
                string result=String.Empty;
                try
                {
                    // If the body cannot be read, the failure is logged and an empty string is
                    // returned, while the status and headers stay set.
                    result= httpresponse.Content.ReadAsStringAsync().Result;
                }
                catch(Exception ex)
                {
                    System.Console.WriteLine("Unable to read http resp content: "+ex.ToString());
                }
                return result;
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Http DownloadUrl exception: "+ex.ToString());
                throw;
            }
        }
    }
}
