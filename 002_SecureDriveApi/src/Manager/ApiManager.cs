/*
 * Talks HTTP to the server for the business layer. Most endpoint methods only name a verb, a path
 * and an anonymous-object body, then hand them to the generic Send. Send builds the request from
 * BaseUrl and the stored cookies, updates Cookies from Set-Cookie headers and turns the reply into
 * an ApiResult. The session therefore lives in this instance's Cookies dictionary, which Logout
 * and ClearCookies empty. The basis and commit calls get replies of more than one shape, so they
 * pass a read callback that picks the type. DownloadFile bypasses Send and fetches its URL
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SecureDrive.Api.Classes;
using SecureDrive.Api.Classes.Basis;
using SecureDrive.Api.Classes.ConnectedClient;
using SecureDrive.Api.Classes.Encryption;
using SecureDrive.Api.Classes.PublicShare;
using SecureDrive.Api.Classes.RequestCommit;
using SecureDrive.Api.Classes.Search;
using SecureDrive.Api.Interfaces;
using SecureDrive.Api.Interfaces.Encryption;
using SecureDrive.Api.Interfaces.FileList;
using SecureDrive.Api.Interfaces.LinkingClient;
using SecureDrive.Api.Interfaces.Login;
using SecureDrive.Api.Interfaces.LoginChallenge;
using SecureDrive.Api.Interfaces.Operations;
using SecureDrive.Api.Interfaces.Password;
using SecureDrive.Api.Interfaces.PublicShare;
using SecureDrive.Api.Interfaces.ResetPassPhrase;
using SecureDrive.Api.Interfaces.Search;

namespace SecureDrive.Api.Manager
{
    /// <summary>
    /// IApiManager over IRestClient: JSON bodies, paths relative to BaseUrl (or SECUREDRIVE_URL when
    /// set), session kept in Cookies from the Set-Cookie replies.
    /// </summary>
    public class ApiManager : IApiManager
    {
        private readonly IRestClient restClient;
        /// <summary>
        /// Only set through BaseUrl, which may replace the given value with SECUREDRIVE_URL.
        /// </summary>
        private string baseUrl;

        public ApiManager(IRestClient restClient)
        {
            this.restClient = restClient;
        }

        /// <summary>
        /// Returns the stored value, not the environment variable's current value.
        /// </summary>
        public string BaseUrl
        {
            get { return baseUrl; }
            set
            {
                // The variable is read at each assignment and overrides any value set here. A
                // later change to it applies only from the next assignment.
                string env = Environment.GetEnvironmentVariable("SECUREDRIVE_URL");
                baseUrl = string.IsNullOrEmpty(env) ? value : env;
            }
        }

        /// <summary>
        /// Shared by all calls on this instance. Each request gets a copy, and replies change this
        /// dictionary itself.
        /// </summary>
        public Dictionary<string, string> Cookies { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Sends one request and fills the result: Result true only for 2xx, status 0 when the request
        /// throws, ResponseData read from the body on success (read may also pick a shape on failure).
        /// </summary>
        private ApiResult<T> Send<T>(Method method, string path, object body = null, Func<HttpStatusCode, string, T> read = null)
        {
            ApiResult<T> result = new ApiResult<T>() { Result = false };
            try
            {
                // Trailing slashes are trimmed so that one "/" joins base and path: base "x/" with
                // path "api/account" gives "x/api/account", and a null base gives "/api/account".
                // A POST or PUT without a body still sends an empty object, while other verbs send
                // none.
                RestRequest request = new RestRequest()
                {
                    Url = (BaseUrl ?? "").TrimEnd('/') + "/" + path,
                    Method = method,
                    Cookies = new Dictionary<string, string>(Cookies),
                    PostData = body ?? (method == Method.POST || method == Method.PUT ? new object() : null)
                };
                // Blocking on Result wraps a failure in an AggregateException, which is why the
                // catch reports the inner exception's message.
                RestResponse response = restClient.Execute(request).Result;
                result.ResponseHttpStatusCode = response.StatusCode;
                foreach (var header in response.Headers ?? new List<KeyValuePair<string, string>>())
                {
                    if (!string.Equals(header.Key, "Set-Cookie", StringComparison.OrdinalIgnoreCase)) continue;
                    // Only the name=value part before the first ";" is kept, so "sid=abc; Path=/"
                    // stores sid as "abc" and drops the attributes.
                    string pair = header.Value.Split(';')[0];
                    int eq = pair.IndexOf('=');
                    // Skips a header with no "=" or with an empty name.
                    if (eq <= 0) continue;
                    string name = pair.Substring(0, eq).Trim(), value = pair.Substring(eq + 1).Trim();
                    // An empty value removes the cookie, as in "sid=; Max-Age=0". When one reply
                    // sets a name twice, the last header wins.
                    if (value.Length == 0) Cookies.Remove(name); else Cookies[name] = value;
                }
                int status = (int)response.StatusCode;
                result.Result = status >= 200 && status < 300;
                if (result.Result == false) result.Message = response.ResponseString ?? "";
                // A read callback runs for every status and decides the data itself. Without one,
                // the body is parsed only on success, and a failure leaves ResponseData at its
                // default.
                if (read != null) result.ResponseData = read(response.StatusCode, response.ResponseString);
                else if (result.Result == true) result.ResponseData = JsonConvert.DeserializeObject<T>(response.ResponseString ?? "");
            }
            catch (Exception ex)
            {
                // Parsing errors land here too. A 2xx reply whose body fails to deserialize ends
                // with Result false but keeps the real status code set above.
                result.Result = false;
                result.ResponseData = default(T);
                result.Message = (ex.InnerException ?? ex).Message;
            }
            return result;
        }

        /// <summary>
        /// Calls whose reply body is not read.
        /// </summary>
        private IApiResult Send(Method method, string path, object body = null)
        {
            // The callback returns null, so the body is never parsed, even on success.
            return Send<object>(method, path, body, (status, text) => null);
        }

        private static string Escape(string value)
        {
            // A null value escapes as an empty string, so it does not throw here.
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Commit replies: 202 or a commit_data_id gives the pending shape, other 2xx the success shape.
        /// </summary>
        private static object ReadCommit(HttpStatusCode status, string body)
        {
            int code = (int)status;
            // Non-2xx replies yield no data.
            if (code < 200 || code >= 300) return null;
            // An empty or non-JSON 2xx body throws here, and Send then reports a failure.
            JObject json = JObject.Parse(body);
            // A 200 body that carries commit_data_id is treated as pending, just like a 202.
            if (status == HttpStatusCode.Accepted || json["commit_data_id"] != null) return json.ToObject<RequestCommitPendingResponse>();
            return json.ToObject<RequestCommitSuccessResponse>();
        }

        public IApiResult<AuthenticationContextResponse> GetAuthenticationContext()
        {
            return Send<AuthenticationContextResponse>(Method.GET, "api/auth/context");
        }

        public IApiResult Login(ILoginParams loginParms, string context)
        {
            // Differs from the overload below only by adding context to the body.
            return Send(Method.POST, "api/auth/login", new { loginParms.Username, loginParms.Password, context });
        }

        public IApiResult Login(ILoginParams loginParms)
        {
            return Send(Method.POST, "api/auth/login", new { loginParms.Username, loginParms.Password });
        }

        public IApiResult Logout()
        {
            IApiResult result = Send(Method.POST, "api/auth/logout");
            // A failed logout keeps the cookies, so the session is still sent on later calls.
            if (result.Result == true) ClearCookies();
            return result;
        }

        public IApiResult ChangePassword(IPasswordChangeInput PasswordChangeParms)
        {
            return Send(Method.POST, "api/auth/password", new { PasswordChangeParms.old_password, PasswordChangeParms.new_password });
        }

        public IApiResult ChangePassword(IPasswordChangeInput input, string context)
        {
            return Send(Method.POST, "api/auth/password", new { input.old_password, input.new_password, context });
        }

        public IApiResult<LinkingClientReponse> LinkNewClient(ILinkingClient linkingClient)
        {
            return Send<LinkingClientReponse>(Method.POST, "api/clients", new { linkingClient.PublicKey, linkingClient.Platform, linkingClient.Hostname });
        }

        public IApiResult UnlinkClient(int client_id)
        {
            return Send(Method.DELETE, "api/clients/" + client_id);
        }

        public IApiResult<ChallengeResponse> ClientLoginChallengeRequest(string username, int client_id)
        {
            return Send<ChallengeResponse>(Method.POST, "api/clients/" + client_id + "/challenge", new { username });
        }

        public IApiResult ClientLoginChallengeResponse(int client_id, ILoginChallenge loginChallenge)
        {
            return Send(Method.POST, "api/clients/" + client_id + "/challenge/response", new { loginChallenge.challenge_response });
        }

        public IApiResult<GetSupportedProtocolVersionsResponse> GetSupportedProtocolVersions()
        {
            return Send<GetSupportedProtocolVersionsResponse>(Method.GET, "api/protocol/versions");
        }

        public IApiResult<Classes.ServiceParameter.ServiceParameterResponse> GetServiceParameters()
        {
            return Send<Classes.ServiceParameter.ServiceParameterResponse>(Method.GET, "api/service/parameters");
        }

        public IApiResult<AccountResponse> GetAccountInformation()
        {
            return Send<AccountResponse>(Method.GET, "api/account");
        }

        /// <summary>
        /// 2xx gives BasisResponse; a non-2xx reply carrying commit_data_id gives BasisResponsePendingCommit
        /// with Result false, so the BL can run the commit recovery.
        /// </summary>
        public IApiResult<object> GetLastBasis()
        {
            return Send<object>(Method.GET, "api/basis", null, (status, body) =>
            {
                int code = (int)status;
                // A 2xx body that does not deserialize as BasisResponse throws, and Send reports a
                // failure.
                if (code >= 200 && code < 300) return JsonConvert.DeserializeObject<BasisResponse>(body);
                JObject json = null;
                // Unparsable error bodies are swallowed, so a plain error reply yields null data
                // instead of an exception.
                try { json = JObject.Parse(body); } catch (JsonException) { }
                return json != null && json["commit_data_id"] != null ? json.ToObject<BasisResponsePendingCommit>() : null;
            });
        }

        public IApiResult<Classes.FileList.FileList> GetFilesList(IFileListParams fileListParams)
        {
            // The path is percent-escaped, so "/a b" becomes "%2Fa%20b". The depth is appended as
            // a number.
            return Send<Classes.FileList.FileList>(Method.GET, "api/files?path=" + Escape(fileListParams.path) + "&depth=" + fileListParams.depth);
        }

        public IApiResult<List<Classes.ClientList.Client>> GetClientList(bool include_unlinked)
        {
            // Written as lowercase "true" or "false" rather than bool.ToString's "True" or
            // "False".
            return Send<List<Classes.ClientList.Client>>(Method.GET, "api/clients?include_unlinked=" + (include_unlinked ? "true" : "false"));
        }

        public IApiResult<ConnectedClientList> GetConnectedClients()
        {
            return Send<ConnectedClientList>(Method.GET, "api/clients/connected");
        }

        public IApiResult<FileCountResponse> GetFileCount(string path = "/")
        {
            return Send<FileCountResponse>(Method.GET, "api/files/count?path=" + Escape(path));
        }

        public IApiResult<SearchList> Search(ISearchParams searchListParams)
        {
            return Send<SearchList>(Method.POST, "api/search", new { searchListParams.query, searchListParams.order_by, searchListParams.reverse });
        }

        public IApiResult<DownloadTokenResponse> GetDownloadToken(string object_key)
        {
            return Send<DownloadTokenResponse>(Method.POST, "api/files/download-token", new { object_key });
        }

        public IApiResult<byte[]> DownloadFile(string URL)
        {
            ApiResult<byte[]> result = new ApiResult<byte[]>() { Result = false };
            try
            {
                // The URL is used as given, outside BaseUrl, and this call passes no cookies.
                result.ResponseData = restClient.DownloadFile(URL);
                // A null download counts as failure. The status is set to 200 or 0 from the data,
                // not read from a reply.
                result.Result = result.ResponseData != null;
                result.ResponseHttpStatusCode = result.ResponseData != null ? HttpStatusCode.OK : 0;
            }
            catch (Exception ex)
            {
                // Unlike Send, this keeps the outer exception's message.
                result.Message = ex.Message;
            }
            return result;
        }

        public IApiResult<BlacklistResponse> GetBlackList()
        {
            return Send<BlacklistResponse>(Method.GET, "api/blacklist");
        }

        public IApiResult<DeclareOperationRequestResponse> GetOperationRequest(int request_id, IOperationRequestParams operationRequestParams)
        {
            IOperationRequestParams p = operationRequestParams;
            // All nine fields are copied into the body, whatever their values.
            return Send<DeclareOperationRequestResponse>(Method.PUT, "api/operations/" + request_id, new { p.operation, p.pathname, p.paired_pathname, p.content_md5, p.content_type, p.content_length, p.encryption_iv, p.encryption_dek, p.version_id });
        }

        public IApiResult<UpdateOperationRequestResponse> UpdateOperationRequest(int request_id)
        {
            // No body is given, so Send posts an empty object.
            return Send<UpdateOperationRequestResponse>(Method.POST, "api/operations/" + request_id + "/update");
        }

        public IApiResult<DeclaredRequestResponse> GetDeclaredRequest()
        {
            return Send<DeclaredRequestResponse>(Method.GET, "api/operations/declared");
        }

        public IApiResult<object> GetRequestCommit(IRequestCommitInput RequestCommit)
        {
            // ReadCommit picks the shape, so the data is either a pending or a success commit
            // response, or null.
            return Send<object>(Method.POST, "api/commit", new { RequestCommit.achieved_operations, RequestCommit.from_basis }, ReadCommit);
        }

        public IApiResult<object> GetCommitRecovery(string commit_data_id)
        {
            // The id is escaped into the path, and an empty-object body is sent.
            return Send<object>(Method.POST, "api/commit/" + Escape(commit_data_id) + "/recovery", null, ReadCommit);
        }

        public IApiResult<RobohashResponse> GetRobohash(string hash)
        {
            return Send<RobohashResponse>(Method.GET, "api/robohash/" + Escape(hash));
        }

        public IApiResult<EncryptionSystemResponse> SetupEncryptionSystem(ISetupEncryptionSystemParams setupEncryptionSystemParams)
        {
            return Send<EncryptionSystemResponse>(Method.POST, "api/encryption", new { setupEncryptionSystemParams.enc_mk, setupEncryptionSystemParams.enc_keychain });
        }

        public IApiResult<EncryptionResponse> GetEncryption(IEncryptionInput encryptionParams)
        {
            return Send<EncryptionResponse>(Method.POST, "api/encryption/keys", new { encryptionParams.object_key });
        }

        public IApiResult ResetPassPhrase(IResetPassPhraseInput param)
        {
            return Send(Method.PUT, "api/encryption/enc_mk", new { param.enc_mk });
        }

        public IApiResult<ENC_MKResponse> GetENC_MK()
        {
            return Send<ENC_MKResponse>(Method.GET, "api/encryption/enc_mk");
        }

        public IApiResult<ENC_KeychainResponse> GetENC_Keychain()
        {
            return Send<ENC_KeychainResponse>(Method.GET, "api/encryption/enc_keychain");
        }

        public IApiResult ResetEncryptionSystem()
        {
            return Send(Method.DELETE, "api/encryption");
        }

        public IApiResult<PublicSharingEntryResponse> GetPublicShareEntity(string share_id)
        {
            return Send<PublicSharingEntryResponse>(Method.GET, "api/shares/" + Escape(share_id));
        }

        public IApiResult<PublicShareResponse> CreatePublicShare(IPublicShareInput param)
        {
            return Send<PublicShareResponse>(Method.POST, "api/shares", new { param.pathname, param.shared_enc_dek, param.duration });
        }

        public IApiResult UpdatePublicShare(string share_id, IUpdatePublicShareInput param)
        {
            return Send(Method.PUT, "api/shares/" + Escape(share_id), new { param.shared_enc_dek, param.duration });
        }

        public IApiResult<List<PublicShareFile>> GetListPublicShares()
        {
            return Send<List<PublicShareFile>>(Method.GET, "api/shares");
        }

        public IApiResult DeletePublicShare(string share_id)
        {
            return Send(Method.DELETE, "api/shares/" + Escape(share_id));
        }

        public IApiResult DeleteAllExpiredPublicShare()
        {
            return Send(Method.DELETE, "api/shares/expired");
        }

        public IApiResult DeleteAllInvalidPublicShare()
        {
            return Send(Method.DELETE, "api/shares/invalid");
        }

        public IApiResult SendPublicSharingLinkMail(string share_id, IShareMailInput param)
        {
            return Send(Method.POST, "api/shares/" + Escape(share_id) + "/mail", new { param.recipients, param.message });
        }

        public void ClearCookies()
        {
            // A successful Logout also runs this. The next call then goes out without a session
            // cookie.
            Cookies.Clear();
        }
    }
}
