/*
 * Wraps an API client in a business layer. Each public operation builds an API input from a model
 * parameter, calls apiClient, and copies Result, Message, HTTP status and response data into a
 * BLResult, turning API classes into model classes. Several fields hold shared state: a lazily
 * filled file list and blacklist, a cached last basis, the master key MK and the personal key
 * EZPersonal in memory, and a queued operation list. Uploads, folders, copies and deletes go
 * through that queue, always enqueued, processed and committed in that order. Many methods call
 * back through the static Instance set by the constructor, so a BLManager must be constructed
 * before they run. EncryptionSetup wraps MK under a passphrase and stores the keychain encrypted
 * under MK, and GetMK and GetEzPersonal undo those steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using SecureDrive.BL.Classes;
using SecureDrive.BL.Interfaces;
using SecureDrive.Api;
using SecureDrive.Api.Interfaces;
using SecureDrive.Api.Classes.FileList;
using SecureDrive.Api.Classes.Input;
using SecureDrive.Model.FileList;
using System.Text.RegularExpressions;
using SecureDrive.Api.Classes;
using SecureDrive.Api.Classes.Encryption;
using System.Linq;
using SecureDrive.Api.Classes.RequestCommit;
using Newtonsoft.Json.Linq;

namespace SecureDrive.BL.Manager
{
    /// <summary>
    /// Per-session state lives in instance fields, yet the object also publishes itself through a
    /// static field. The most recently constructed instance is therefore the one that Instance
    /// returns and that the Instance-based calls below act on.
    /// </summary>
    public class BLManager : IBLManager
    {
        /// <summary>
        /// The base address the constructor assigns to apiClient.BaseUrl and the BaseURL property
        /// returns.
        /// </summary>
        private const string BASEURL = "https://securedrive.example/";

        /// <summary>
        /// Path prefix for the encrypted area, tested with a plain StartsWith. CreatePublicShare
        /// and UpdatePublicShare wrap a share key only for pathnames that start with it, and
        /// PutElement fetches the metadata prefix only for such keys. The trailing slash is part of
        /// the test: "SecureVault/a.txt" matches, "SecureVaultX/a.txt" does not.
        /// </summary>
        public const string TOPSECRETAREA = "SecureVault/";

        /// <summary>
        /// Raised from GetEzPersonal when the keychain cannot be fetched or cannot be decrypted
        /// with the current MK. By the time handlers run, both keys are already cleared.
        /// </summary>
        public event EventHandler MKExpired;
        /// <summary>
        /// MK and EZPersonal are cleared before the handlers run. A handler therefore sees the keys
        /// gone, and later DownloadFile or share calls must load them again through GetMK and
        /// GetEzPersonal.
        /// </summary>
        protected void OnMKExpired(EventArgs e)
        {
            MK = null;
            EZPersonal = null;

            // The delegate is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot lead to invoking null.
            EventHandler handler = MKExpired;
                
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public string BaseURL
        {
            get
            {
                return BASEURL;
            }
        }

        /// <summary>
        /// Makes no request and reads only the local cookie count. One stored cookie or more counts
        /// as logged in, and ClearCookies turns it back to false.
        /// </summary>
        public bool IsLogged
        {
            get
            {
                return (this.apiClient.Cookies.Count > 0);
            }
        }

        /// <summary>
        /// Collaborators set once by the constructor. crypto, saveFile and http are also handed to
        /// the QueuedOperationList that OperationList creates on first use.
        /// </summary>
        private IApiManager apiClient = null;
        IRestClient http = null;
        ISaveFile saveFile = null;
        ICrypto crypto = null;

        /// <summary>
        /// Sets the API base address and registers this object as the static Instance.
        /// DeleteElement, CopyElement, PutElement, GetMK, GetEzPersonal and the share methods go
        /// through Instance, so they act on the last BLManager constructed.
        /// </summary>
        public BLManager(IApiManager apiClient, ICrypto crypto, ISaveFile saveFile, IRestClient http)
        {
            this.apiClient = apiClient;
            this.crypto = crypto;
            this.http = http;
            this.saveFile = saveFile;
            this.apiClient.BaseUrl = BASEURL;
            _instance = this;

        }

        /// <summary>
        /// Success needs all three steps (login, challenge request and challenge response) to be
        /// non-null and to carry Result true. Any null or failed step keeps the default failure
        /// message with Result false.
        /// </summary>
        private BLResult<Model.Link.LinkingClientResult> ValidateLogin(IApiResult resultLogin, IApiResult<ChallengeResponse> resultChallenge, IApiResult resultResponse)
        {
            BLResult<Model.Link.LinkingClientResult> returnValue = new BLResult<Model.Link.LinkingClientResult>() { Message = "Login non effettuata", Result = false, };
            if (resultLogin != null && resultLogin.Result == true && resultChallenge != null && resultChallenge.Result == true && resultResponse != null && resultResponse.Result == true)
            {
                returnValue.Result = true;
                returnValue.Message = "Login effettuata";
            }
            return returnValue;
        }

        /// <summary>
        /// A new object is built on each call, so callers can overwrite Message and
        /// ResponseHttpStatusCode without touching other results.
        /// </summary>
        private BLResult<Model.Link.LinkingClientResult> LoginFailed()
        {
            return new BLResult<Model.Link.LinkingClientResult>() { Message = "Login non effettuata", Result = false, };
        }

        /// <summary>
        /// Untyped twin of LoginFailed, used where the caller returns a plain IBLResult.
        /// </summary>
        private BLResult LoginProcessFailed()
        {
            return new BLResult() { Message = "Login non effettuata", Result = false, };
        }

        public void ClearCookies()
        {
            apiClient.ClearCookies();
        }

        /// <summary>
        /// Runs three requests in fixed order: authentication context, login with that context,
        /// then linking of the client described by login. The first failing step returns with that
        /// step's message and HTTP status. On success Data carries the client_id from the link
        /// response.
        /// </summary>
        public IBLResult<Model.Link.LinkingClientResult> LoginAndLink(Model.Login.ILoginParams login)
        {
            // Reset before the attempt, so a 401 recorded earlier by Files no longer marks the
            // session as disconnected.
            IsDisconnected = false;
            string context = "";

            IApiResult<AuthenticationContextResponse> authResult = null;

            authResult = apiClient.GetAuthenticationContext();


            // The context has to come from a successful call. A failed one ends the method here,
            // before the username and password are sent.
            if (authResult.Result == true)
            {
                context = authResult.ResponseData.context;
            }else{
                BLResult<Model.Link.LinkingClientResult> returnFail = LoginFailed();
                returnFail.Message = authResult.Message;
                returnFail.ResponseHttpStatusCode = authResult.ResponseHttpStatusCode;
                return returnFail;
                
            }

            IApiResult loginResult = null;
            LoginParams input = new LoginParams();
            // The null check comes after the context request has already been made. A null login
            // returns the generic failure with no status code.
            if (login == null)
            {
                return LoginFailed();
            }
            input.Username = login.Username;
            input.Password = login.Password;
            // Recorded before the login call, so it holds the last attempted user name even when
            // the login fails.
            _username = login.Username;

            loginResult = apiClient.Login(input, context);
            if (loginResult.Result == false){
                
                BLResult<Model.Link.LinkingClientResult> returnFail =  LoginFailed();
                returnFail.Message = loginResult.Message;
                returnFail.ResponseHttpStatusCode = loginResult.ResponseHttpStatusCode;
                return returnFail;
            }

            Api.Classes.Input.LinkingClient linkParams = new Api.Classes.Input.LinkingClient();
            linkParams.Hostname = login.Hostname;
            linkParams.Platform = login.Platform;
            linkParams.PublicKey = login.PublicKey;
            // Linking uses the session created by the login just made, with the hostname, platform
            // and public key from the same login parameter.
            IApiResult<Api.Classes.LinkingClientReponse> linkResult = apiClient.LinkNewClient(linkParams);

            if (linkResult.Result == false)
            {
                BLResult<Model.Link.LinkingClientResult> returnFail = LoginFailed();
                returnFail.Message = linkResult.Message;
                returnFail.ResponseHttpStatusCode = linkResult.ResponseHttpStatusCode;
                return returnFail;
            }

            BLResult<Model.Link.LinkingClientResult> returnValue = new BLResult<Model.Link.LinkingClientResult>();
            returnValue.Message = "";
            returnValue.Result = true;
            returnValue.Message = linkResult.Message;
            returnValue.Data = new Model.Link.LinkingClientResult();
            returnValue.Data.Client_Id = linkResult.ResponseData.client_id;

            returnValue.ResponseHttpStatusCode = linkResult.ResponseHttpStatusCode;

            return returnValue;
        }

        /// <summary>
        /// Same context-then-login sequence as LoginAndLink, without linking. A failed context
        /// request returns early, but the login outcome itself is passed through as it is,
        /// successful or not, with its message and status.
        /// </summary>
        public IBLResult Login(Model.Login.ILoginParams login)
        {
            IsDisconnected = false;
            string context = "";

            IApiResult<AuthenticationContextResponse> authResult = null;

            authResult = apiClient.GetAuthenticationContext();


            if (authResult.Result == true)
            {
                context = authResult.ResponseData.context;
            }else{
                // A failed context returns the typed failure result, which still satisfies the
                // IBLResult return type.
                BLResult<Model.Link.LinkingClientResult> returnFail = LoginFailed();
                returnFail.Message = authResult.Message;
                returnFail.ResponseHttpStatusCode = authResult.ResponseHttpStatusCode;
                return returnFail;
                
            }

            IApiResult loginResult = null;
            LoginParams input = new LoginParams();
            if (login == null)
            {
                return LoginProcessFailed();
            }
            input.Username = login.Username;
            input.Password = login.Password;
            _username = login.Username;

            loginResult = apiClient.Login(input, context);

            return new BLResult()
            {
                Result = loginResult.Result,
                ResponseHttpStatusCode = loginResult.ResponseHttpStatusCode,
                Message = loginResult.Message
            };
        }

        /// <summary>
        /// Links a client using the current session only. login must be non-null, since its fields
        /// are read without a check. The failure result carries the server's message and status,
        /// and success carries the new client_id.
        /// </summary>
        public IBLResult<Model.Link.LinkingClientResult> Link(Model.Login.ILoginParams login)
        {
            Api.Classes.Input.LinkingClient param = new Api.Classes.Input.LinkingClient();
            param.Hostname = login.Hostname;
            param.Platform = login.Platform;
            param.PublicKey = login.PublicKey;
            IApiResult<Api.Classes.LinkingClientReponse> linkResult = apiClient.LinkNewClient(param);
                
            
            if (linkResult.Result == false)
            {
                BLResult<Model.Link.LinkingClientResult> returnFail =  LoginFailed();
                returnFail.ResponseHttpStatusCode = linkResult.ResponseHttpStatusCode;
                returnFail.Message = linkResult.Message;
                return returnFail;

            }
            BLResult<Model.Link.LinkingClientResult> returnValue = new BLResult<Model.Link.LinkingClientResult>();
            returnValue.Message = "";
            returnValue.Result = true;
            returnValue.Data = new Model.Link.LinkingClientResult();
            returnValue.Data.Client_Id = linkResult.ResponseData.client_id;
            returnValue.Message = linkResult.Message;
            returnValue.ResponseHttpStatusCode = linkResult.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// Data is filled whenever the response has data, even when Result is false, so callers
        /// should test Result before trusting challenge_response.
        /// </summary>
        public IBLResult<Model.Challenge.ChallengeLoginRequestResult> ClientLoginChallengeRequest(Model.Challenge.IChallengeLoginRequestParam param)
        {
            IApiResult<ChallengeResponse> result = null;
            result = apiClient.ClientLoginChallengeRequest(param.Username, param.ClientID);
            BLResult<Model.Challenge.ChallengeLoginRequestResult> returnValue = new BLResult<Model.Challenge.ChallengeLoginRequestResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.Challenge.ChallengeLoginRequestResult();
                returnValue.Data.challenge_response = result.ResponseData.challenge_response;
            }
            returnValue.Message = result.Message;
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// The answer bytes are sent Base64 encoded inside a ChallengeResponse.
        /// Convert.ToBase64String throws on null, so param.Challege_Response must be set.
        /// </summary>
        public IBLResult ClientLoginChallengeResponse(Model.Challenge.IChallengeLoginResponseParam param)
        {
            IApiResult result = null;
            Api.Classes.ChallengeResponse response = new Api.Classes.ChallengeResponse();
            response.challenge_response = Convert.ToBase64String(param.Challege_Response);
            result = apiClient.ClientLoginChallengeResponse(param.ClientID, response);
            BLResult returnValue = new BLResult();
            returnValue.Message = result.Message;
            returnValue.Result = result.Result;
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            returnValue.Message = result.Message;
            return returnValue;
        }

        /// <summary>
        /// Logs in through the apiClient overload that takes no authentication context, then lists
        /// from the root with depth -1, the same values GetFileList uses. Neither call goes through
        /// FileList, so a 503 here triggers no commit recovery.
        /// </summary>
        public IBLResult<Api.Classes.FileList.FileList> LoginAndList(Model.Login.ILoginParams login)
        {
            IsDisconnected = false;
            LoginParams input = new LoginParams();
            if (login == null)
            {
                // A null login fails before any request, unlike Login and LoginAndLink, which
                // fetch the context first.
                return new BLResult<Api.Classes.FileList.FileList>() { Message = "Login non effettuata", Result = false, };
            }
            input.Username = login.Username;
            input.Password = login.Password;
            _username = login.Username;

            IApiResult loginResult = apiClient.Login(input);
            if (loginResult.Result == false)
            {
                return new BLResult<Api.Classes.FileList.FileList>() { Message = loginResult.Message, Result = false, ResponseHttpStatusCode = loginResult.ResponseHttpStatusCode };
            }

            Api.Classes.Input.FileListParams fileListParams = new Api.Classes.Input.FileListParams() { path = "/", depth = -1 };
            IApiResult<Api.Classes.FileList.FileList> fileList = apiClient.GetFilesList(fileListParams);
            // The listing result copies Message, Result and Data but no HTTP status code, unlike
            // the login failure just above.
            return new BLResult<Api.Classes.FileList.FileList>()
            {
                Message = fileList.Message,
                Result = fileList.Result,
                Data = fileList.ResponseData,
            };
        }

        /// <summary>
        /// Asks Instance for the last basis. Recovery starts only when that call fails and its Data
        /// is exactly a BasisResponsePendingCommit, and the commit_data_id is passed on.
        /// CommitRecovery's result is discarded, so the caller learns nothing about whether
        /// recovery worked.
        /// </summary>
        public void TryToFindAndRecoverCommit()
        {
            IBLResult<object> basisResult = Instance.GetLastBasis();
            if (basisResult.Result == false && basisResult.Data != null && basisResult.Data.GetType() == typeof(Model.Basis.BasisResponsePendingCommit))
            {
                string commitDataId = ((Model.Basis.BasisResponsePendingCommit)basisResult.Data).commit_data_id;
                CommitRecovery(commitDataId);
            }
        }

        /// <summary>
        /// Lists through the API and maps the API file list onto model classes. A 503 triggers a
        /// recovery attempt before mapping, but the returned value still describes the first,
        /// failed listing, so the caller has to list again to see the recovered state.
        /// </summary>
        public IBLResult<FileListResult> FileList(Model.FileList.IFileListParams input)
        {
            Api.Classes.Input.FileListParams param = new Api.Classes.Input.FileListParams();
            param.path = input.Path;
            param.depth = input.Depth;
            IApiResult<Api.Classes.FileList.FileList> result = apiClient.GetFilesList(param);
            if (result.ResponseHttpStatusCode == HttpStatusCode.ServiceUnavailable)
            {
                TryToFindAndRecoverCommit();
            }

            BLResult<FileListResult> returnValue = new BLResult<FileListResult>();
            returnValue.Message = result.Message;
            returnValue.Result = result.Result;
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            // Data is created whenever the response has data, even on failure. Files and last
            // commit are copied only when Result is true, so a failed result with data holds an
            // empty list and a last commit whose fields are unset.
            if (result.ResponseData != null)
            {
                FileListResult fileListResult = new FileListResult();
                Model.Basis.BasisResponse lastCommit = new Model.Basis.BasisResponse();
                returnValue.Data = fileListResult;
                fileListResult.last_commit = lastCommit;
                fileListResult.files_list = new List<Model.FileList.File>();
                fileListResult.last_commit.client = new Model.ClientList.Client();

                if (returnValue.Result == true)
                {
                    // Each API file becomes a new model file with etag, key, lmtime and size
                    // copied. Order is kept, and an empty files_list gives an empty result list.
                    foreach (Api.Classes.FileList.File file in result.ResponseData.files_list)
                    {
                        Model.FileList.File tmpFile = new Model.FileList.File();
                        tmpFile.etag = file.etag;
                        tmpFile.key = file.key;
                        tmpFile.lmtime = file.lmtime;
                        tmpFile.size = file.size;
                        fileListResult.files_list.Add(tmpFile);
                    }
                    fileListResult.last_commit.basis = result.ResponseData.last_commit.basis;
                    fileListResult.last_commit.date = result.ResponseData.last_commit.date;
                    fileListResult.last_commit.client.commit_in_progress = result.ResponseData.last_commit.client.commit_in_progress;
                    fileListResult.last_commit.client.hostname = result.ResponseData.last_commit.client.hostname;
                    fileListResult.last_commit.client.id = result.ResponseData.last_commit.client.id;
                    fileListResult.last_commit.client.platform = result.ResponseData.last_commit.client.platform;
                    // Enum.Parse with ignoreCase true maps the status text onto statusClient
                    // regardless of casing, so two spellings that differ only in case give the
                    // same member. A text naming no member throws ArgumentException, and a null
                    // text throws ArgumentNullException.
                    fileListResult.last_commit.client.status = (Model.Enum.statusClient)System.Enum.Parse(typeof(Model.Enum.statusClient), result.ResponseData.last_commit.client.status, true);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Set to true by Files when a request answers 401, and back to false by Files on other
        /// failures and by the login methods.
        /// </summary>
        private bool _isdisconnected = false;
        public bool IsDisconnected
        {
            get
            {
                return _isdisconnected;
            }

            set
            {
                _isdisconnected = value;
            }
        }

        private bool _isdatasetloadfailed = false;
        /// <summary>
        /// The getter reads once: a true value is returned a single time and cleared on the way
        /// out. Example: Files gets a 500, so the flag is true; the first read returns true and a
        /// second read returns false until Files fails again.
        /// </summary>
        public bool IsDatasetLoadFailed
        {
            get
            {
                if (_isdatasetloadfailed)
                {
                    _isdatasetloadfailed = false;
                    return true;
                }
                return _isdatasetloadfailed;
                
            }

            set
            {
                _isdatasetloadfailed = value;
            }
        }

        /// <summary>
        /// Cached last basis, filled on first read of LastBasis and replaceable through its setter.
        /// Files and FileList never update it, so it can lag behind the list's own last_commit.
        /// </summary>
        private Model.Basis.BasisResponse _lastbasis = null;
        public Model.Basis.BasisResponse LastBasis
        {
            // A failed fetch returns null without caching, so the next read asks the server again.
            // A successful fetch is cached until the setter replaces it.
            get
            {
                if (_lastbasis == null)
                {
                    IBLResult<object> result = null;
                    result = GetLastBasis();
                    if (result.Result == false)
                    {
                        return null;
                    }
                    _lastbasis = (Model.Basis.BasisResponse)result.Data;
                }
                return _lastbasis;
            }
            set
            {
                _lastbasis = value;
            }
            
        }

        private FileListResult _files = null;

        /// <summary>
        /// Returns the cached file list, refreshed when the cache is null or empty, or when the
        /// server's last basis differs from the one stored with the list. Once the cache is filled,
        /// each read still costs one basis request, plus a full listing when the list is stale.
        /// </summary>
        public FileListResult Files
        {
            get
            {

                // Clearing the flag first means a failure from an earlier read is forgotten unless
                // this read fails too.
                IsDatasetLoadFailed = false;
                
                bool forceretrf = false;

                // The blacklist is loaded here as a side effect. A failed load leaves it null, so
                // the next read of Files or BlackList retries.
                if (_blacklist == null)
                {  
                    IBLResult<Model.BlackList.BlackListResult> blacklistResult = GetBlackList();
                    if (blacklistResult.Result == true)
                    {
                        _blacklist = blacklistResult.Data;
                    }
                }


                // An empty cached list skips the basis check and goes straight to the reload
                // below.
                if (_files != null && _files.files_list.Count > 0)
                {
                    IBLResult<object> result = GetLastBasis();

                    // A failed basis check does not stop the read. forceretrf stays false, the old
                    // list is returned with an OK status, and only the flags record the failure.
                    if (result.Result == false)
                    {

                        if (result.ResponseHttpStatusCode == HttpStatusCode.Unauthorized)
                        {
                            IsDisconnected = true;
                        }
                        else
                        {
                            IsDisconnected = false;


                            IsDatasetLoadFailed = true;
                        }

                    }
                    else
                    {
                        // String comparison with != is value equality in C#, so any difference
                        // between the cached and the server basis forces a full reload, whether
                        // the server basis is newer or not.
                        if (_files.last_commit.basis != ((Model.Basis.BasisResponse)result.Data).basis)
                        {
                            forceretrf = true;
                        }
                    }
                }

                // Reached when the cache is null, empty or stale. For example, cached basis "b1"
                // and server basis "b2" set forceretrf, and the whole tree is listed again.
                if (_files == null || _files.files_list.Count == 0 || forceretrf)
                {
                    IBLResult<FileListResult> result = GetFileList();

                    if (result.Result == false)
                    {

                        if (result.ResponseHttpStatusCode == HttpStatusCode.Unauthorized)
                        {
                            IsDisconnected = true;
                        }
                        else
                        {
                            IsDisconnected = false;
                        

                         
                            IsDatasetLoadFailed = true;
                        }
                            // The failure value is a fresh object with an empty list and KO
                            // status. _files is left as it was, so CurrentFiles still shows the
                            // previous list.
                            return new FileListResult()
                            {
                                files_list = new List<Model.FileList.File>(),
                                status = new Model.FileList.FileListStatus()
                                {
                                    status = Model.FileList.FileListStatusType.KO,
                                    message = "Non è possibile aggiornare la lista dei file.",
                                },
                            };

                    }

                
                    _files= result.Data;
                    // The freshly listed data is replaced by FilterFileNotIn's result for the
                    // SecurePassword/ prefix. UpdateFileList does the same, so both refresh paths
                    // produce the same contents.
                    _files.files_list = _files.FilterFileNotIn("SecurePassword/");
                }
                // The status is set to OK on every read that reaches this point, including reads
                // that return the cached list unchanged after a failed basis check.
                _files.status = new Model.FileList.FileListStatus()
                {
                    status = Model.FileList.FileListStatusType.OK,
                    message = "",
                };
                return _files;
            }

            set
            {
                _files = value;
            }
        }

        /// <summary>
        /// Reads and writes the same field as Files, with no request, refresh or status change. It
        /// is null until Files, UpdateFileList or a setter has filled it.
        /// </summary>
        public FileListResult CurrentFiles
        {
            get
            {
               
                return _files;
            }

            set
            {
                _files = value;
            }
        }

        /// <summary>
        /// Falls back to Files only when nothing is cached. When Files fails, its empty KO object
        /// is stored in _files here, last_commit is null, and the property returns an empty string.
        /// The next Files read then sees an empty list and reloads.
        /// </summary>
        public string CurrentBasis
        {
            
            get
            {
                if (_files == null)
                {
                    _files = Files;
                }
                if (_files != null && _files.last_commit != null)
                {
                        return _files.last_commit.basis;
                }
                return "";
            }
        }

        /// <summary>
        /// Queue shared by DeleteElement, CopyElement and PutElement. The getter creates it on
        /// first use, while the setter and Deserialize replace it.
        /// </summary>
        private QueuedOperationList _OperationList = null;
        public QueuedOperationList OperationList
        {
            get
            {
                // Lazy creation hands over the constructor's crypto, saveFile and http, so the
                // queue uses the same collaborators as this manager.
                if (_OperationList == null)
                {
                    _OperationList = new QueuedOperationList(crypto, saveFile, http);
                }
                return _OperationList;
            }

            set
            {
                _OperationList = value;
            }
        }

        private Model.BlackList.BlackListResult _blacklist = null;

        /// <summary>
        /// Same lazy load as in Files. Both use _blacklist, so whichever runs first fills it for
        /// the other, and a failed load returns null.
        /// </summary>
        public Model.BlackList.BlackListResult BlackList
        {
            get
            {
                if (_blacklist == null)
                {  
                    IBLResult<Model.BlackList.BlackListResult> result = GetBlackList();
                    if (result.Result == true)
                    {
                        _blacklist = result.Data;
                    }
                }
                return _blacklist;
            }
        }

        /// <summary>
        /// Master key in plain form, in memory only. EncryptionSetup and GetMK set it, OnMKExpired
        /// clears it, and GetEzPersonal needs it to decrypt the keychain.
        /// </summary>
        public byte[] MK { get; set; }
        /// <summary>
        /// Personal key taken from the decrypted keychain. DownloadFile, CreatePublicShare and
        /// UpdatePublicShare use it to unwrap object DEKs, and OnMKExpired clears it together with
        /// MK.
        /// </summary>
        public byte[] EZPersonal { get; set; }

        private string _username;

        /// <summary>
        /// Maps the HTTP status of a basis request: 200 gives CONNECTED, 401 gives DISCONNECTED,
        /// and any other code, such as a 503 during a pending commit, gives ERROR. The response
        /// body is not read.
        /// </summary>
        public SecureDrive.Model.Enum.ConnectedStatusEnum GetConnectedStatus(){
            
            IBLResult<object> svContext=null;
                
            svContext = GetLastBasis();

            if (svContext.ResponseHttpStatusCode == HttpStatusCode.OK)
            {
                return Model.Enum.ConnectedStatusEnum.CONNECTED;
            }
            else
            if (svContext.ResponseHttpStatusCode == HttpStatusCode.Unauthorized)
            {
                return Model.Enum.ConnectedStatusEnum.DISCONNECTED;
            }
            else
            {
                return Model.Enum.ConnectedStatusEnum.ERROR;
            }

        }

        /// <summary>
        /// Set by the constructor and overwritten by each later construction.
        /// </summary>
        private static BLManager _instance;

        /// <summary>
        /// Throws until a BLManager has been constructed, so static use before setup fails with an
        /// exception instead of a null reference.
        /// </summary>
        public static BLManager Instance
        {
            get 
            {
                if (_instance == null)
                {
                    throw new Exception("Not initialized");
                }
                return _instance; 
            }
        }


        public IBLResult Logout()
        {
            IApiResult result = null;
            result = apiClient.Logout();
            return new BLResult()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// Checks credentials by logging in and logging out right away. Unlike Login, a failed
        /// context request does not stop it, and the login is then sent with an empty context.
        /// </summary>
        public IBLResult LoginLogout(Model.Login.ILoginParams login)
        {
            IsDisconnected = false;
            string context = "";

            IApiResult<AuthenticationContextResponse> authResult = null;

            authResult = apiClient.GetAuthenticationContext();


            if (authResult.Result == true)
            {
                context = authResult.ResponseData.context;
            }
            IApiResult loginResult = null;
            LoginParams input = new LoginParams();
            if (login == null)
            {
                // A null login is caught only after the context request has gone out, and it
                // returns the generic failure.
                return LoginFailed();
            }
            input.Username = login.Username;
            input.Password = login.Password;
            _username = login.Username;

            loginResult = apiClient.Login(input, context);

            // A failed login returns only the status code. The server's message is replaced by the
            // generic failure text.
            if (loginResult.Result == false){
                
                BLResult<Model.Link.LinkingClientResult> returnFail =  LoginFailed();
                returnFail.ResponseHttpStatusCode = loginResult.ResponseHttpStatusCode;
                return returnFail;
            }



            // The returned result describes the logout, so Result true means the login and the
            // logout both succeeded.
            loginResult = apiClient.Logout();
            BLResult returnOK = new BLResult()
            {
                Message = loginResult.Message, Result = loginResult.Result,
            };
            returnOK.ResponseHttpStatusCode = loginResult.ResponseHttpStatusCode;

            return returnOK;

             
        }

        /// <summary>
        /// Sends old and new passwords with an authentication context. A failed context request
        /// does not stop the call and leaves the context empty.
        /// </summary>
        public IBLResult ChangePassword(SecureDrive.Model.Password.IChangePasswordParams changePasswordParams)
        {
            string context = "";

            IApiResult<AuthenticationContextResponse> authResult = null;

            authResult = apiClient.GetAuthenticationContext();


            if (authResult.Result == true)
            {
                context = authResult.ResponseData.context;
            }
            
            IApiResult loginResult = null;
            SecureDrive.Api.Classes.Password.ChangePasswordParams input = new Api.Classes.Password.ChangePasswordParams();
            // A null parameter returns the generic login failure after the context request has
            // already gone out.
            if (changePasswordParams == null)
            {
                return LoginFailed();
            }
            input.new_password = changePasswordParams.new_password;
            input.old_password = changePasswordParams.old_password;

            loginResult = apiClient.ChangePassword(input, context);
            
            return new BLResult()
            {
                Message = loginResult.Message,
                Result = loginResult.Result,
                ResponseHttpStatusCode = loginResult.ResponseHttpStatusCode,
            };
        }

        /// <summary>
        /// Links the client described by param to the current session. Data is filled whenever the
        /// response has data, even when Result is false.
        /// </summary>
        public IBLResult<Model.Link.LinkingClientResult> LinkNewClient(Model.Link.ILinkingClientParams param)
        {
            Api.Classes.Input.LinkingClient linkParams = new Api.Classes.Input.LinkingClient();
            linkParams.Hostname = param.Hostname;
            linkParams.Platform = param.Platform;
            linkParams.PublicKey = param.PublicKey;
            IApiResult<Api.Classes.LinkingClientReponse> result = null;
            result = apiClient.LinkNewClient(linkParams);
            BLResult<Model.Link.LinkingClientResult> returnValue = new BLResult<Model.Link.LinkingClientResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.Link.LinkingClientResult();
                returnValue.Data.Client_Id = result.ResponseData.client_id;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;

        }

        public IBLResult UnlinkClient(int Client_Id)
        {
            IApiResult result = null;
            result = apiClient.UnlinkClient(Client_Id);
            return new BLResult()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// Copies only the status fields, so Data stays null even on success and callers can only
        /// test Result.
        /// </summary>
        public IBLResult<Model.SupportedProtocol.GetSupportedProtocolVersionsResult> GetSupportedProtocolVersions()
        {
            IApiResult<Api.Classes.GetSupportedProtocolVersionsResponse> result = null;
            result = apiClient.GetSupportedProtocolVersions();
            return new BLResult<Model.SupportedProtocol.GetSupportedProtocolVersionsResult>()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// public_sharing is created but left empty. Only max_file_size,
        /// max_requests_per_transaction and metadata_prefix are copied, and the response's protocol
        /// and storage must be present, or the copy throws.
        /// </summary>
        public IBLResult<Model.ServiceParameters.ServiceParameterResult> GetServiceParameter()
        {
            IApiResult<Api.Classes.ServiceParameter.ServiceParameterResponse> result = null;
            result = apiClient.GetServiceParameters();
            BLResult<Model.ServiceParameters.ServiceParameterResult> returnValue = new BLResult<Model.ServiceParameters.ServiceParameterResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.ServiceParameters.ServiceParameterResult();
                returnValue.Data.protocol = new Model.ServiceParameters.Protocol();
                returnValue.Data.public_sharing = new Model.ServiceParameters.PublicSharing();
                returnValue.Data.storage = new Model.ServiceParameters.Storage();

                returnValue.Data.protocol.max_file_size = result.ResponseData.protocol.max_file_size;
                returnValue.Data.protocol.max_requests_per_transaction = result.ResponseData.protocol.max_requests_per_transaction;
                
                returnValue.Data.storage.metadata_prefix = result.ResponseData.storage.metadata_prefix;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        public IBLResult<Model.AccountInformation.AccountInformationResult> GetAccountInformation()
        {
            IApiResult<Api.Classes.AccountResponse> result = null;
            result = apiClient.GetAccountInformation();
            BLResult<Model.AccountInformation.AccountInformationResult> returnValue = new BLResult<Model.AccountInformation.AccountInformationResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.AccountInformation.AccountInformationResult();
                returnValue.Data.id = result.ResponseData.id;
                returnValue.Data.email = result.ResponseData.email;
                returnValue.Data.role = result.ResponseData.role;
                // Cast by numeric value, so the API's status number must line up with the model
                // status enum.
                returnValue.Data.status = (Model.Enum.status)result.ResponseData.status;
                returnValue.Data.max_quota = result.ResponseData.max_quota;
                // used_space includes versioned data: for example, 300 used plus 200 versioning
                // gives 500 in the result.
                returnValue.Data.used_space = (result.ResponseData.used_space+result.ResponseData.versioning_used_space) ;
                returnValue.Data.expiration_date = result.ResponseData.expiration_date;
                returnValue.Data.using_encryption = result.ResponseData.using_encryption;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// Passes include_unlinked through to the API. Clients are copied only on success, so a
        /// failed result with data holds an empty ClientList.
        /// </summary>
        public IBLResult<Model.ClientList.ClientListResult> GetClientList(bool include_unlinked)
        {
            IApiResult<System.Collections.Generic.List<Api.Classes.ClientList.Client>> result = null;
            result = apiClient.GetClientList(include_unlinked);
            Model.ClientList.ClientListResult rListClient = new Model.ClientList.ClientListResult();
            BLResult<Model.ClientList.ClientListResult> returnValue = new BLResult<Model.ClientList.ClientListResult>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                rListClient.ClientList = new System.Collections.Generic.List<Model.ClientList.Client_List>();
                returnValue.Data = rListClient;

                if (result.Result == true)
                {

                    foreach (Api.Classes.ClientList.Client client in result.ResponseData)
                    {
                        Model.ClientList.Client_List tmpClient = new Model.ClientList.Client_List();
                        tmpClient.id = client.id;
                        tmpClient.hostname = client.hostname;
                        tmpClient.platform = client.platform;
                        tmpClient.connected = client.connected;
                        tmpClient.last_login = client.last_login;
                        tmpClient.link_date = client.link_date;
                        rListClient.ClientList.Add(tmpClient);
                    }
                }


            }
            
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// connected_clients is copied only on success, and pending_commit is copied in the same
        /// branch, so it keeps its default after a failure.
        /// </summary>
        public IBLResult<Model.ConnectedClients.ConnectedClientListResult> GetConnectedClient()
        {
            IApiResult<Api.Classes.ConnectedClient.ConnectedClientList> result = null;
            result = apiClient.GetConnectedClients();
            Model.ConnectedClients.ConnectedClientListResult rListConnectedClient = new Model.ConnectedClients.ConnectedClientListResult();
            BLResult<Model.ConnectedClients.ConnectedClientListResult> returnValue = new BLResult<Model.ConnectedClients.ConnectedClientListResult>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                rListConnectedClient.connected_clients = new List<Model.ConnectedClients.ConnectedClient>();
                returnValue.Data = rListConnectedClient;

                if (result.Result == true)
                {

                    foreach (Api.Classes.ConnectedClient.ConnectedClient client in result.ResponseData.connected_clients)
                    {
                        Model.ConnectedClients.ConnectedClient tmpClient = new Model.ConnectedClients.ConnectedClient();
                        tmpClient.id = client.id;
                        tmpClient.hostname = client.hostname;
                        tmpClient.platform = client.platform;
                        tmpClient.status = client.status;
                        tmpClient.commit_in_progress = client.commit_in_progress;
                        rListConnectedClient.connected_clients.Add(tmpClient);
                    }
                    returnValue.Data.pending_commit = result.ResponseData.pending_commit;
                }


            }

            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// Counts from the root when no path is given. Count is copied whenever the response has
        /// data, regardless of Result.
        /// </summary>
        public IBLResult<Model.File.FileCountResult> GetFileCount(string path = "/")
        {
            IApiResult<Api.Classes.FileCountResponse> result = null;
            result = apiClient.GetFileCount(path);
            BLResult<Model.File.FileCountResult> returnValue = new BLResult<Model.File.FileCountResult>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.File.FileCountResult();
                returnValue.Data.Count = result.ResponseData.Count;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        public IBLResult<Model.Search.SearchResult> Search(Model.Search.ISearchParams input)
        {
            Api.Classes.Search.SearchParams param = new Api.Classes.Search.SearchParams();
            // The sort order is cast between two enum types by numeric value, so both enums must
            // keep matching values for each order.
            param.order_by = (Api.Enum.SearchSortOrderEnum)input.order_by;
            param.query = input.query;
            param.reverse = input.reverse;
            IApiResult<Api.Classes.Search.SearchList> result = null;
            result = apiClient.Search(param);
            Model.Search.SearchResult rsearch = new Model.Search.SearchResult();
            BLResult<Model.Search.SearchResult> returnValue = new BLResult<Model.Search.SearchResult>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                rsearch.fileList = new List<Model.Search.SearchedFile>();
                returnValue.Data = rsearch;

                if (result.Result == true)
                {

                    // Matches are copied only on success, keeping the server's order. A failed
                    // result with data holds an empty fileList.
                    foreach (Api.Classes.Search.SearchedFile file in result.ResponseData.fileList)
                    {
                        Model.Search.SearchedFile tmparr = new Model.Search.SearchedFile();
                        tmparr.etag = file.etag;
                        tmparr.key = file.key;
                        tmparr.lmtime = file.lmtime;
                        tmparr.size = file.size;
                        rsearch.fileList.Add(tmparr);
                    }
                }

                

            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;

        }

        /// <summary>
        /// Maps the token and also downloads the bytes from download_url through http, so a
        /// successful result holds the content in Data.file. The proof of integrity is copied path
        /// by path and turned into skip lists before the download.
        /// </summary>
        public IBLResult<Model.DownloadToken.DownloadTokenResult> GetDownloadToken(string object_key)
        {
            IApiResult<Api.Classes.DownloadTokenResponse> result = null;
            result = apiClient.GetDownloadToken(object_key);
            BLResult<Model.DownloadToken.DownloadTokenResult> returnValue = new BLResult<Model.DownloadToken.DownloadTokenResult>() { Message = result.Message, Result = result.Result, ResponseHttpStatusCode = result.ResponseHttpStatusCode};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.DownloadToken.DownloadTokenResult();

                returnValue.Data.download_url = result.ResponseData.download_url;
                returnValue.Data.encryption_iv = result.ResponseData.encryption_iv;
                returnValue.Data.encryption_dek = result.ResponseData.encryption_dek;
                returnValue.Data.expires = result.ResponseData.expires;
                returnValue.Data.proof = new Model.DownloadToken.ProofOfIntegrity();
                returnValue.Data.proof.expected_basis = result.ResponseData.proof.expected_basis;
                returnValue.Data.proof.operation = result.ResponseData.proof.operation;
                returnValue.Data.proof.pathname = result.ResponseData.proof.pathname;
                returnValue.Data.proof.proofpaths = new Dictionary<string, List<Model.DownloadToken.ProofNode>>();


                // Each proof path is copied into a new list under the same key, with node order
                // kept. A repeated key cannot occur, since the keys come from a dictionary.
                foreach (string key in result.ResponseData.proof.proofpaths.Keys)
                {

                    
                    List<Model.DownloadToken.ProofNode> tmpnode = new List<Model.DownloadToken.ProofNode>();

                    returnValue.Data.proof.proofpaths.Add(key, tmpnode);

                    foreach (SecureDrive.Api.Classes.Proof.ProofNode node in result.ResponseData.proof.proofpaths[key])
                    {
                        Model.DownloadToken.ProofNode proofNode = new Model.DownloadToken.ProofNode();

                        proofNode.filehash = node.filehash;

                        proofNode.height = node.height;
                        proofNode.isplateau = node.isplateau;
                        proofNode.label = node.label;
                        proofNode.pathname = node.pathname;
                        // The proxy is optional: a node without one keeps proxy null, while
                        // proxy_side is copied in both cases.
                        if (node.proxy != null)
                        {
                            proofNode.proxy = new Model.DownloadToken.ProxyNode();
                            proofNode.proxy.filehash = node.proxy.filehash;
                            proofNode.proxy.height = node.proxy.height;
                            proofNode.proxy.label = node.proxy.label;
                            proofNode.proxy.pathname = node.proxy.pathname;
                        }
                        proofNode.proxy_side = node.proxy_side;

                        tmpnode.Add(proofNode);
                    }
                   

                

                }

                // CreateSkipLists runs only after every path has been copied, so it works on the
                // complete proof.
                returnValue.Data.proof.CreateSkipLists();

                returnValue.Data.actions = Model.DownloadToken.DownloadTokenActions.OK;
                
                
                returnValue.Data.file = http.DownloadFile(returnValue.Data.download_url);

                // A null download turns the result into a failure but keeps the token fields in
                // Data. DownloadFile checks Data.file for this case.
                if (returnValue.Data.file == null)
                {
                    returnValue.Result = false;
                    returnValue.Message = "Il download è fallito";
                    return returnValue;
                }

            }




            

            return returnValue;
        }

        /// <summary>
        /// Downloads an object through its token; a SecureVault file is decrypted with its DEK,
        /// itself unwrapped with EZPersonal, so Data is always the plain content.
        /// </summary>
        public IBLResult<byte[]> DownloadFile(string object_key)
        {
            IBLResult<Model.DownloadToken.DownloadTokenResult> token = GetDownloadToken(object_key);
            BLResult<byte[]> returnValue = new BLResult<byte[]>() { Message = token.Message, Result = token.Result, ResponseHttpStatusCode = token.ResponseHttpStatusCode };
            // Any failure of the token step, or no downloaded bytes, ends here with the token's
            // message and status and Data null.
            if (token.Result != true || token.Data == null || token.Data.file == null)
            {
                returnValue.Result = false;
                return returnValue;
            }

            returnValue.Data = token.Data.file;
            // An empty or null encryption_dek means the bytes are returned exactly as downloaded.
            if (!String.IsNullOrEmpty(token.Data.encryption_dek))
            {
                // EZPersonal is loaded only when missing. GetEzPersonal needs MK, and when it
                // fails it raises MKExpired, which clears both keys.
                if (EZPersonal == null && GetEzPersonal().Result != true)
                {
                    returnValue.Result = false;
                    returnValue.Data = null;
                    return returnValue;
                }
                // The DEK arrives Base64 encoded and wrapped under EZPersonal. It is unwrapped
                // first and then decrypts the file. A null from either step ends as a failure with
                // Data null.
                byte[] dek = crypto.Decrypt(Convert.FromBase64String(token.Data.encryption_dek), EZPersonal, null);
                returnValue.Data = dek == null ? null : crypto.Decrypt(token.Data.file, dek, null);
                if (returnValue.Data == null)
                {
                    returnValue.Result = false;
                    returnValue.Message = "Il download è fallito";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the five pattern lists with GetRange(0, Count), which yields new lists, so edits
        /// to the result leave the response untouched. Any of the five lists being null in the
        /// response makes the copy throw.
        /// </summary>
        public IBLResult<Model.BlackList.BlackListResult> GetBlackList()
        {
            IApiResult<Api.Classes.BlacklistResponse> result = null;
            result = apiClient.GetBlackList();
            BLResult<Model.BlackList.BlackListResult> returnValue = new BLResult<Model.BlackList.BlackListResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.BlackList.BlackListResult();
                returnValue.Data.folders = result.ResponseData.folders.GetRange(0, result.ResponseData.folders.Count);
                returnValue.Data.file_patterns = result.ResponseData.file_patterns.GetRange(0, result.ResponseData.file_patterns.Count);
                returnValue.Data.contains = result.ResponseData.contains.GetRange(0, result.ResponseData.contains.Count);
                returnValue.Data.extensions = result.ResponseData.extensions.GetRange(0, result.ResponseData.extensions.Count);
                returnValue.Data.endswith = result.ResponseData.endswith.GetRange(0, result.ResponseData.endswith.Count);
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            
            return returnValue;
        }

        /// <summary>
        /// Declares one operation under request_id by copying every parameter field into the API
        /// input. The upload URL and the proof of integrity come back, and the proof is copied path
        /// by path into skip lists exactly as in GetDownloadToken.
        /// </summary>
        public IBLResult<Model.DeclareOperationRequest.DeclareOperationRequestResult> GetOperationRequest(int request_id, Model.DeclareOperationRequest.IOperationRequestParams param)
        {
            Api.Classes.DeclareOperationRequestParams p = new Api.Classes.DeclareOperationRequestParams();
            p.operation = param.operation;
            p.pathname = param.pathname;
            p.paired_pathname = param.paired_pathname;
            p.content_md5 = param.content_md5;
            p.content_type = param.content_type;
            p.content_length = param.content_length;
            p.encryption_iv = param.encryption_iv;
            p.encryption_dek = param.encryption_dek;
            p.version_id = param.version_id;
            IApiResult<Api.Classes.DeclareOperationRequestResponse> result = null;
            result = apiClient.GetOperationRequest(request_id, p);
            BLResult<Model.DeclareOperationRequest.DeclareOperationRequestResult> returnValue = new BLResult<Model.DeclareOperationRequest.DeclareOperationRequestResult>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {

                returnValue.Data = new Model.DeclareOperationRequest.DeclareOperationRequestResult();
                returnValue.Data.upload_url = result.ResponseData.upload_url;
                returnValue.Data.proof = new Model.DownloadToken.ProofOfIntegrity();
                returnValue.Data.proof.expected_basis = result.ResponseData.proof.expected_basis;
                returnValue.Data.proof.operation = result.ResponseData.proof.operation;
                returnValue.Data.proof.pathname = result.ResponseData.proof.pathname;
                returnValue.Data.proof.proofpaths = new Dictionary<string, List<Model.DownloadToken.ProofNode>>();

                foreach (string key in result.ResponseData.proof.proofpaths.Keys)
                {

                    List<Model.DownloadToken.ProofNode> tmpnode = new List<Model.DownloadToken.ProofNode>();

                    returnValue.Data.proof.proofpaths.Add(key, tmpnode);

                    foreach (SecureDrive.Api.Classes.Proof.ProofNode node in result.ResponseData.proof.proofpaths[key])
                    {
                        Model.DownloadToken.ProofNode proofNode = new Model.DownloadToken.ProofNode();

                        proofNode.filehash = node.filehash;

                        proofNode.height = node.height;
                        proofNode.isplateau = node.isplateau;
                        proofNode.label = node.label;
                        proofNode.pathname = node.pathname;
                        if (node.proxy != null)
                        {
                            proofNode.proxy = new Model.DownloadToken.ProxyNode();
                            proofNode.proxy.filehash = node.proxy.filehash;
                            proofNode.proxy.height = node.proxy.height;
                            proofNode.proxy.label = node.proxy.label;
                            proofNode.proxy.pathname = node.proxy.pathname;
                        }
                        proofNode.proxy_side = node.proxy_side;

                        tmpnode.Add(proofNode);
                    }




                }

                // Skip lists are built after all paths are copied. Proxy nodes and proxy_side are
                // carried over unchanged, as in GetDownloadToken.
                returnValue.Data.proof.CreateSkipLists();

            }

            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// The proof is handed over as the API returned it, without the node-by-node copy the other
        /// proof methods do.
        /// </summary>
        public IBLResult<Model.UpdateOperationRequest.UpdateOperationRequestResult> UpdateOperationRequest(int request_id)
        {
            IApiResult<Api.Classes.UpdateOperationRequestResponse> result = null;
            result = apiClient.UpdateOperationRequest(request_id);
            BLResult<Model.UpdateOperationRequest.UpdateOperationRequestResult> returnValue = new BLResult<Model.UpdateOperationRequest.UpdateOperationRequestResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.UpdateOperationRequest.UpdateOperationRequestResult();
                returnValue.Data.proof = result.ResponseData.proof;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// request_id, last_commit_basis and Last_commit_ts are copied whenever data is present,
        /// whatever Result says.
        /// </summary>
        public IBLResult<Model.DeclaredRequest.DeclaredRequestResult> GetDeclaredRequest()
        {
            IApiResult<Api.Classes.DeclaredRequestResponse> result = null;
            result = apiClient.GetDeclaredRequest();
            BLResult<Model.DeclaredRequest.DeclaredRequestResult> returnValue = new BLResult<Model.DeclaredRequest.DeclaredRequestResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.DeclaredRequest.DeclaredRequestResult();
                returnValue.Data.request_id = result.ResponseData.request_id;
                returnValue.Data.last_commit_basis = result.ResponseData.last_commit_basis;
                returnValue.Data.Last_commit_ts = result.ResponseData.Last_commit_ts;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// Sends the achieved operations, copied with GetRange, relative to from_basis. The exact
        /// runtime type of the response picks Data: a success response gives basis and timestamp, a
        /// pending one gives the commit_data_id for CommitRecovery, and any other type leaves Data
        /// null. The HTTP status is not copied.
        /// </summary>
        public IBLResult<object> RequestCommit(Model.RequestCommit.IRequestCommitParams param)
        {
            SecureDrive.Api.Classes.RequestCommit.RequestCommitParams p = new SecureDrive.Api.Classes.RequestCommit.RequestCommitParams();
            p.from_basis = param.from_basis;
            p.achieved_operations = param.achieved_operations.GetRange(0, param.achieved_operations.Count);
            IApiResult<object> result = null;
            result = apiClient.GetRequestCommit(p);

            BLResult<object> returnValue = new BLResult<object>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                // GetType() == typeof tests the exact type, so a subclass of either response type
                // matches neither branch.
                if (result.ResponseData.GetType() == typeof(Api.Classes.RequestCommit.RequestCommitSuccessResponse))
                {
                    Model.RequestCommit.RequestCommitSuccessResult tmp = new Model.RequestCommit.RequestCommitSuccessResult();
                    returnValue.Data = tmp;
                    tmp.basis = ((SecureDrive.Api.Classes.RequestCommit.RequestCommitSuccessResponse)result.ResponseData).basis;
                    tmp.timestamp = ((SecureDrive.Api.Classes.RequestCommit.RequestCommitSuccessResponse)result.ResponseData).timestamp;

                }
                if (result.ResponseData.GetType() == typeof(Api.Classes.RequestCommit.RequestCommitPendingResponse))
                {
                    Model.RequestCommit.RequestCommitPendingResult tmp = new Model.RequestCommit.RequestCommitPendingResult();
                    returnValue.Data = tmp;
                    tmp.commit_data_id = ((SecureDrive.Api.Classes.RequestCommit.RequestCommitPendingResponse)result.ResponseData).commit_data_id;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Maps the recovery answer exactly as RequestCommit does, so a commit still pending comes
        /// back again as a pending result carrying a commit_data_id. As in RequestCommit, the HTTP
        /// status is not copied.
        /// </summary>
        public IBLResult<object> CommitRecovery(string commit_data_id)
        {
            
            IApiResult<object> result = null;
            result = apiClient.GetCommitRecovery(commit_data_id);

            BLResult<object> returnValue = new BLResult<object>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                if (result.ResponseData.GetType() == typeof(Api.Classes.RequestCommit.RequestCommitSuccessResponse))
                {
                    Model.RequestCommit.RequestCommitSuccessResult tmp = new Model.RequestCommit.RequestCommitSuccessResult();
                    returnValue.Data = tmp;
                    tmp.basis = ((SecureDrive.Api.Classes.RequestCommit.RequestCommitSuccessResponse)result.ResponseData).basis;
                    tmp.timestamp = ((SecureDrive.Api.Classes.RequestCommit.RequestCommitSuccessResponse)result.ResponseData).timestamp;

                }
                if (result.ResponseData.GetType() == typeof(Api.Classes.RequestCommit.RequestCommitPendingResponse))
                {
                    Model.RequestCommit.RequestCommitPendingResult tmp = new Model.RequestCommit.RequestCommitPendingResult();
                    returnValue.Data = tmp;
                    tmp.commit_data_id = ((SecureDrive.Api.Classes.RequestCommit.RequestCommitPendingResponse)result.ResponseData).commit_data_id;
                }
            }
            return returnValue;
    
        }

        public IBLResult<Model.Robohash.Robohashresult> GetRobohash(string hash)
        {
            IApiResult<Api.Classes.RobohashResponse> result = null;
            result = apiClient.GetRobohash(hash);
            BLResult<Model.Robohash.Robohashresult> returnValue = new BLResult<Model.Robohash.Robohashresult>() { Message = result.Message, Result = result.Result};

            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.Robohash.Robohashresult();
                // Data is created whenever the response has data, but the image is copied only on
                // success, so a failed result may carry an empty Data.
                if (result.Result == true)
                {
                    returnValue.Data.image = result.ResponseData.image;
                }
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// Sends the wrapped master key and the encrypted keychain, both Base64 strings built by
        /// EncryptionSetup. Data is an empty object whenever data came back, so success shows only
        /// through Result.
        /// </summary>
        public IBLResult<Model.Encryption.EncryptionSystemResult> SetupEncryptionSystem(Model.Encryption.ISetupEncryptionSystemParams param)
        {
            Api.Classes.Encryption.EncryptionSystemParams p = new EncryptionSystemParams();
            p.enc_mk = param.enc_mk;
            p.enc_keychain = param.enc_keychain;
            IApiResult<EncryptionSystemResponse> result = null;
            result = apiClient.SetupEncryptionSystem(p);
            BLResult<Model.Encryption.EncryptionSystemResult> returnValue = new BLResult<Model.Encryption.EncryptionSystemResult>() { Message = result.Message, Result = result.Result};

            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.Encryption.EncryptionSystemResult();
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;

            return returnValue;
        }

        public IBLResult<Model.Encryption.EncryptionResult> GetEncryption(Model.Encryption.IEncryptionParams param)
        {
            Api.Classes.Encryption.EncryptionParams p = new EncryptionParams();
            
            // The object keys are copied with GetRange before they are sent.
            p.object_key = param.object_key.GetRange(0, param.object_key.Count);
            IApiResult<EncryptionResponse> result = null;
            result = apiClient.GetEncryption(p);
            BLResult<Model.Encryption.EncryptionResult> returnValue = new BLResult<Model.Encryption.EncryptionResult>() { Message = result.Message, Result = result.Result };

            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.Encryption.EncryptionResult();
                returnValue.Data.IVs_DEKs = new Dictionary<string, Model.Encryption.IVsDEKs>();
                foreach (string key in result.ResponseData.IVs_DEKs.Keys)
                {
                    Model.Encryption.IVsDEKs tmpiv = new Model.Encryption.IVsDEKs();
                    // Each key maps to a pair: index 0 is taken as the IV and index 1 as the DEK.
                    // An entry with fewer than two items throws.
                    tmpiv.IVs = result.ResponseData.IVs_DEKs[key][0];
                    tmpiv.DEKs = result.ResponseData.IVs_DEKs[key][1];
                    returnValue.Data.IVs_DEKs.Add(key, tmpiv);
                }
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;

            return returnValue;
        }

        /// <summary>
        /// Replaces the stored wrapped master key. ChangePassPhrase calls it with MK wrapped under
        /// the new passphrase.
        /// </summary>
        public IBLResult ResetPassPhrase(Model.ResetPassPhrase.IResetPassPhraseParams param)
        {
            Api.Classes.ResetPassPhrase.ResetPassPhraseInput p = new SecureDrive.Api.Classes.ResetPassPhrase.ResetPassPhraseInput();
            p.enc_mk = param.enc_mk;
            IApiResult result = null;
            result = apiClient.ResetPassPhrase(p);
            return new BLResult()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// Returns the stored wrapped master key, Base64 encoded, with its set_on value. GetMK and
        /// EncryptionSetupTest use it, and a 404 lets EncryptionSetupTest report an uninitialised
        /// system.
        /// </summary>
        public IBLResult<Model.ENC_MK.ENC_MKResult> GetENC_MK()
        {
            IApiResult<ENC_MKResponse> result = null;
            result = apiClient.GetENC_MK();
            BLResult<Model.ENC_MK.ENC_MKResult> returnValue = new BLResult<Model.ENC_MK.ENC_MKResult>() { Message = result.Message, Result = result.Result};
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.ENC_MK.ENC_MKResult();
                returnValue.Data.enc_mk = result.ResponseData.enc_mk;
                returnValue.Data.set_on = result.ResponseData.set_on;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// Returns the keychain encrypted under MK, Base64 encoded. GetEzPersonal decrypts it.
        /// </summary>
        public IBLResult<Model.ENC_Keychain.ENC_KeychainResult> GetENC_Keychain()
        {
            IApiResult<Api.Classes.Encryption.ENC_KeychainResponse> result = null;
            result = apiClient.GetENC_Keychain();
            BLResult<Model.ENC_Keychain.ENC_KeychainResult> returnValue = new BLResult<Model.ENC_Keychain.ENC_KeychainResult>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.ENC_Keychain.ENC_KeychainResult();
                returnValue.Data.enc_keychain = result.ResponseData.enc_keychain;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        public IBLResult ResetEncryptionSystem()
        {
            IApiResult result = null;
            result = apiClient.ResetEncryptionSystem();
            return new BLResult()
            {
                Message = result.Message, 
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// shared_enc_dek is copied too, so a caller holding the share password can unwrap the DEK
        /// that CreatePublicShare wrapped.
        /// </summary>
        public IBLResult<Model.PublicShareEntity.GetPublicShareEntityResult> GetPublicShareEntity(string share_id)
        {
            IApiResult<Api.Classes.PublicSharingEntryResponse> result = null;
            result = apiClient.GetPublicShareEntity(share_id);
            BLResult<Model.PublicShareEntity.GetPublicShareEntityResult> returnValue = new BLResult<Model.PublicShareEntity.GetPublicShareEntityResult>() { Message = result.Message, Result = result.Result };

            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.PublicShareEntity.GetPublicShareEntityResult();
                returnValue.Data.download_url = result.ResponseData.download_url;
                returnValue.Data.lmtime = result.ResponseData.lmtime;
                returnValue.Data.etag = result.ResponseData.etag;
                returnValue.Data.file = result.ResponseData.file;
                returnValue.Data.size = result.ResponseData.size;
                returnValue.Data.shared_enc_dek = result.ResponseData.shared_enc_dek;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// For a pathname in the encrypted area with a non-null sharing password, the object's DEK
        /// is unwrapped with EZPersonal and wrapped again under a key derived from that password,
        /// then sent as shared_enc_dek. The password itself is never sent. If the DEK or EZPersonal
        /// cannot be obtained, the share is still created, only without shared_enc_dek.
        /// </summary>
        public IBLResult<Model.PublicShareEntity.CreatePublicShareResult> CreatePublicShare(Model.PublicShareEntity.ICreatePublicShareParams param)
        {
            Api.Classes.PublicShare.PublicShareInput publicShareInput = new Api.Classes.PublicShare.PublicShareInput();
            publicShareInput.pathname = param.pathname;
            publicShareInput.duration = param.duration;
            
            //recupero la chiave criptata di quella cartella
            if (param.pathname.StartsWith(TOPSECRETAREA) && param.sharing_password != null)
            {
                Model.Encryption.EncryptionParams encParams = new Model.Encryption.EncryptionParams();
                encParams.object_key = new System.Collections.Generic.List<string>();
                encParams.object_key.Add(param.pathname);
                IBLResult<Model.Encryption.EncryptionResult> encResult = this.GetEncryption(encParams);
                // GetEzPersonal reloads the keychain on every call, even when EZPersonal is
                // already set. When it fails it raises MKExpired, so a failed share also clears
                // the in-memory keys.
                IBLResult ezResult = BLManager.Instance.GetEzPersonal();

                if (encResult.Result == true && encResult.Data.IVs_DEKs.ContainsKey(param.pathname) && ezResult.Result == true)
                {
                    byte[] keyToEncrypt = encResult.Data.IVs_DEKs[param.pathname].DEKs;
                    byte[] decryptedKey = crypto.Decrypt(keyToEncrypt, BLManager.Instance.EZPersonal, null);

                    // The PBKDF2 salt is derived from the password alone, its hash Base64 encoded,
                    // so nothing beyond the password has to be stored or sent for the key to be
                    // derived again.
                    string saltString = Convert.ToBase64String(crypto.HashBytes(Encoding.UTF8.GetBytes(param.sharing_password)));
                    byte[] PassKey = crypto.Pbkdf2(param.sharing_password, saltString);

                    publicShareInput.shared_enc_dek = crypto.Encrypt(decryptedKey, PassKey, null);
                }
            }
            IApiResult<Api.Classes.PublicShareResponse> result = null;
            result = apiClient.CreatePublicShare(publicShareInput); 
            BLResult<Model.PublicShareEntity.CreatePublicShareResult> returnValue = new BLResult<Model.PublicShareEntity.CreatePublicShareResult>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                returnValue.Data = new Model.PublicShareEntity.CreatePublicShareResult();
                returnValue.Data.id = result.ResponseData.id;
            }
            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        /// <summary>
        /// Changes the share's duration and, for encrypted-area paths with a password, rewraps the
        /// DEK as CreatePublicShare does. param.pathname serves only that check and key lookup,
        /// while share_id selects the share. Unlike CreatePublicShare, an empty password also skips
        /// the wrapping.
        /// </summary>
        public IBLResult UpdatePublicShare(string share_id, Model.PublicShareEntity.IUpdatePublicShareParams param)
        {
            Api.Classes.PublicShare.UpdatePublicShareInput publicShareInput = new Api.Classes.PublicShare.UpdatePublicShareInput();
            publicShareInput.duration = param.duration;

            //recupero la chiave criptata di quella cartella
            if (param.pathname.StartsWith(TOPSECRETAREA) && param.sharing_password != null && param.sharing_password != "")
            {
                Model.Encryption.EncryptionParams encParams = new Model.Encryption.EncryptionParams();
                encParams.object_key = new System.Collections.Generic.List<string>();
                encParams.object_key.Add(param.pathname);
                IBLResult<Model.Encryption.EncryptionResult> encResult = this.GetEncryption(encParams);
                IBLResult ezResult = BLManager.Instance.GetEzPersonal();
                if (encResult.Result == true && encResult.Data.IVs_DEKs.ContainsKey(param.pathname) && ezResult.Result == true)
                {
                    byte[] keyToEncrypt = encResult.Data.IVs_DEKs[param.pathname].DEKs;
                    byte[] decryptedKey = crypto.Decrypt(keyToEncrypt, BLManager.Instance.EZPersonal, null);

                    string saltString = Convert.ToBase64String(this.crypto.HashBytes(Encoding.UTF8.GetBytes(param.sharing_password)));
                    byte[] PassKey = crypto.Pbkdf2(param.sharing_password, saltString);

                    publicShareInput.shared_enc_dek = crypto.Encrypt(decryptedKey, PassKey, null);
                }
            }

            IApiResult result = null;
            result = apiClient.UpdatePublicShare(share_id, publicShareInput);
            return new BLResult()
            {
                Message = result.Message, 
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// Shares are copied only on success. A failed result with data holds an empty list, and no
        /// data leaves Data null.
        /// </summary>
        public IBLResult<List<Model.PublicShareEntity.PublicShareFile>> GetListPublicShares()
        {
            IApiResult<List<Api.Classes.PublicShare.PublicShareFile>> result = null;
            result = apiClient.GetListPublicShares();
            BLResult<List<Model.PublicShareEntity.PublicShareFile>> returnValue = new BLResult<List<Model.PublicShareEntity.PublicShareFile>>() { Message = result.Message, Result = result.Result };
            if (result.ResponseData != null)
            {
                List<Model.PublicShareEntity.PublicShareFile> listshare = new List<Model.PublicShareEntity.PublicShareFile>();
                returnValue.Data = listshare;
                if (result.Result == true)
                {
                    foreach (Api.Classes.PublicShare.PublicShareFile ps in result.ResponseData)
                    {
                        Model.PublicShareEntity.PublicShareFile tmp = new Model.PublicShareEntity.PublicShareFile();
                        tmp.id = ps.id;
                        tmp.pathname = ps.pathname;
                        tmp.expires_on = ps.expires_on;
                        tmp.created_on = ps.created_on;
                        tmp.download_count = ps.download_count;
                        tmp.file_status = ps.file_status;
                        tmp.expired = ps.expired;
                        listshare.Add(tmp);
                    }
                }
            }

            returnValue.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            return returnValue;
        }

        public IBLResult DeletePublicShare(string share_id)
        {
            IApiResult result = null;
            result = apiClient.DeletePublicShare(share_id);
            return new BLResult()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        public IBLResult DeleteAllExpiredPublicShare()
        {
            IApiResult result = null;
            result = apiClient.DeleteAllExpiredPublicShare();
            return new BLResult()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        public IBLResult DeleteAllInvalidPublicShare()
        {
            IApiResult result = null;
            result = apiClient.DeleteAllInvalidPublicShare();
            return new BLResult()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// Sends the share link for share_id to the given recipients together with a message.
        /// CreateAndShareFile and UpdatePublicShareAndSend call it only when recipients is
        /// non-empty.
        /// </summary>
        public IBLResult SendPublicSharingLinkMail(string share_id, Model.PublicShareEntity.IShareMailParams param)
        {
            Api.Classes.PublicShare.ShareMailInput shareMailInput = new Api.Classes.PublicShare.ShareMailInput();
            shareMailInput.recipients = param.recipients;
            shareMailInput.message = param.message;
            IApiResult result = null;
            result = apiClient.SendPublicSharingLinkMail(share_id, shareMailInput);
            return new BLResult()
            {
                Message = result.Message,
                Result = result.Result,
                ResponseHttpStatusCode = result.ResponseHttpStatusCode
            };
        }

        /// <summary>
        /// The runtime type of Data tells callers which case applies: BasisResponse for a finished
        /// commit, BasisResponsePendingCommit while a commit is pending. TryToFindAndRecoverCommit,
        /// LastBasis and Files depend on that type. The status is copied in the initializer, so it
        /// is present even when there is no data.
        /// </summary>
        public IBLResult<object> GetLastBasis()
        {
            IApiResult<object> result = null;
            result = apiClient.GetLastBasis();
            BLResult<object> returnValue = new BLResult<object>() { Message = result.Message, Result = result.Result, ResponseHttpStatusCode = result.ResponseHttpStatusCode};

            if (result.ResponseData != null)
            {
                if (result.ResponseData.GetType() == typeof(Api.Classes.Basis.BasisResponse))
                {
                    Model.Basis.BasisResponse tmp = new Model.Basis.BasisResponse();
                    returnValue.Data = tmp;
                    tmp.basis = ((SecureDrive.Api.Classes.Basis.BasisResponse)result.ResponseData).basis;
                    tmp.date = ((SecureDrive.Api.Classes.Basis.BasisResponse)result.ResponseData).date;
                    tmp.client = new Model.ClientList.Client();
                    tmp.client.id = ((SecureDrive.Api.Classes.Basis.BasisResponse)result.ResponseData).client.id;
                    tmp.client.hostname = ((SecureDrive.Api.Classes.Basis.BasisResponse)result.ResponseData).client.hostname;
                    tmp.client.platform = ((SecureDrive.Api.Classes.Basis.BasisResponse)result.ResponseData).client.platform;
                    // Same case-insensitive Enum.Parse as in FileList. A status text naming no
                    // member throws here as well.
                    tmp.client.status = (Model.Enum.statusClient)System.Enum.Parse(typeof(Model.Enum.statusClient), ((SecureDrive.Api.Classes.Basis.BasisResponse)result.ResponseData).client.status, true);
                    tmp.client.commit_in_progress = ((SecureDrive.Api.Classes.Basis.BasisResponse)result.ResponseData).client.commit_in_progress;
                    
                }
                if (result.ResponseData.GetType() == typeof(Api.Classes.Basis.BasisResponsePendingCommit))
                {
                    Model.Basis.BasisResponsePendingCommit tmp = new Model.Basis.BasisResponsePendingCommit();
                    returnValue.Data = tmp;
                    tmp.commit_data_id = ((SecureDrive.Api.Classes.Basis.BasisResponsePendingCommit)result.ResponseData).commit_data_id;
                }
            }

            return returnValue;

    
        }

        /// <summary>
        /// Context-then-login like the other overload, but a failed context request is ignored and
        /// the login is sent with an empty context. Failure returns the generic message with no
        /// status. Success returns an empty message and no status code either.
        /// </summary>
        public IBLResult Login(string Username, string Password)
        {
            IsDisconnected = false;
            string context = "";

            IApiResult<AuthenticationContextResponse> authResult = null;

            authResult = apiClient.GetAuthenticationContext();


            if (authResult.Result == true)
            {
                context = authResult.ResponseData.context;
            }

            SecureDrive.Api.Classes.Input.LoginParams input = new LoginParams();
            input.Username = Username;
            input.Password = Password;
            _username = Username;

            IApiResult loginResult = apiClient.Login(input, context);

            if (loginResult.Result == false)
            {

                return LoginFailed();
            }



            return new BLResult()
            {
                Message = "",
                Result = true
            };

        }
        /// <summary>
        /// Whole-tree listing from the root through FileList, so a 503 also triggers commit
        /// recovery here. Both Files and UpdateFileList call it.
        /// </summary>
        private IBLResult<Model.FileList.FileListResult> GetFileList()
        {
            Model.FileList.FileListParams fileListParams = new Model.FileList.FileListParams();
            fileListParams.Depth = -1;
            fileListParams.Path = "/";
            return FileList(fileListParams);
                                
        }


        /// <summary>
        /// Passes the caller's DEK and IV through to the queued NEWFILE operation. Both may be
        /// null.
        /// </summary>
        public SecureDrive.BL.Interfaces.IBLResult UploadFile(string object_key, byte[] filedata, byte[] DEK = null, byte[] IV = null)
        {
            return PutElement(object_key, filedata, DEK, IV);
        }

        /// <summary>
        /// A folder is put as a zero-length NEWFILE element at object_key, through the same
        /// enqueue, process and commit path as an upload.
        /// </summary>
        public SecureDrive.BL.Interfaces.IBLResult CreateFolder(string object_key)
        {
            return PutElement(object_key, new byte[0]);
        }


        /// <summary>
        /// Enqueue, process and commit run in this order on the returned queue number, and a failed
        /// step stops the later ones. Failure gives Result false with no message.
        /// </summary>
        public SecureDrive.BL.Interfaces.IBLResult DeleteElement(string object_key)
        {


            BLResult returnValue = new BLResult();
            returnValue.Result = false;


            // Deletes always pass an empty metadata prefix, even in the encrypted area where
            // PutElement fetches one.
            string metadataprefix = "";
            
            int queuednr = Instance.OperationList.EnqueueOperation(object_key, new byte[0], OperationType.DELETE, metadataprefix);
            if (Instance.OperationList.ProcessOperation(queuednr).Result == false)
            {
                return returnValue;
            }

            if (Instance.OperationList.CommitOperation(queuednr).Result == false)
            {
                return returnValue;
            }

           
           
            returnValue.Result = true;


            return returnValue;
        }


        /// <summary>
        /// Queues a COPY whose target is newpathname, with the source object_key and its etag as
        /// extra arguments, then processes and commits it as DeleteElement does.
        /// </summary>
        public SecureDrive.BL.Interfaces.IBLResult CopyElement(string object_key, string newpathname, string etag)
        {


            BLResult returnValue = new BLResult();
            returnValue.Result = false;

           


            string metadataprefix = "";

            int queuednr = Instance.OperationList.EnqueueOperation(newpathname, new byte[0], OperationType.COPY, metadataprefix, object_key, etag);
            if (Instance.OperationList.ProcessOperation(queuednr).Result == false)
            {
                return returnValue;
            }

            if (Instance.OperationList.CommitOperation(queuednr).Result == false)
            {
                return returnValue;
            }



            returnValue.Result = true;


            return returnValue;
        }


        /// <summary>
        /// Reloads _files unconditionally with the same filter Files applies. On failure it keeps
        /// the old list and touches neither IsDisconnected nor IsDatasetLoadFailed.
        /// </summary>
        public void UpdateFileList()
        
        {
            IBLResult<FileListResult> result = GetFileList();
            if (result.Result == true)
            {
                _files= result.Data;
                _files.files_list = _files.FilterFileNotIn("SecurePassword/");
            }
        }


        /// <summary>
        /// A rename is a copy followed by a delete, two separately committed operations. If the
        /// delete fails, the copy stays and both names exist. Result always mirrors the last step
        /// that ran.
        /// </summary>
        public IBLResult RenameElement(string object_key, string newpathname, string etag){
            BLResult returnValue = new BLResult();

            // Copio il nuovo file
            BLResult copyResult = (BLResult)CopyElement(object_key, newpathname,etag);
            returnValue.Result = copyResult.Result;
            if (copyResult.Result  == false)
            {
                returnValue.Message = "Errore durante la rinominazione del file";
                return returnValue;
            }


            // Cancello il vecchio file
            BLResult deleteResult = (BLResult)DeleteElement(object_key);
            returnValue.Result = deleteResult.Result;

            if (deleteResult.Result  == false)
            {
                returnValue.Message = "Errore durante la cancellazione del file originale";
                return returnValue;
            }


            


            return returnValue;
        }


        /// <summary>
        /// For encrypted-area keys the service metadata prefix is fetched on every call. If that
        /// request fails the prefix stays empty and the upload still goes ahead. DEK and IV are
        /// passed last to EnqueueOperation, after three null arguments.
        /// </summary>
        private BLResult PutElement(string object_key,  byte[] filedata, byte[] DEK = null, byte[] IV = null)
        {
            BLResult returnValue = new BLResult();
            returnValue.Result = false;
            
            string metadataprefix = "";

            if (object_key.StartsWith(TOPSECRETAREA))
            {

                IBLResult<Model.ServiceParameters.ServiceParameterResult> sp = Instance.GetServiceParameter();
                if (sp.Result == true && sp.Data != null && sp.Data.storage != null)
                {
                    metadataprefix = sp.Data.storage.metadata_prefix;
                }
            }

            int queuednr = Instance.OperationList.EnqueueOperation(object_key, filedata, OperationType.NEWFILE, metadataprefix, null, null, null, DEK, IV);
            if (Instance.OperationList.ProcessOperation(queuednr).Result == false)
            {
                return returnValue;
            }

            if (Instance.OperationList.CommitOperation(queuednr).Result == false)
            {
                return returnValue;
            }

           
           
            returnValue.Result = true;

                

            return returnValue;
        }


        /// <summary>
        /// Concatenates a then b. For example, lengths 32 and 48 give 80 bytes, with b starting at
        /// index 32. Neither argument may be null.
        /// </summary>
        private byte[] CombineBytes(byte[] a, byte[] b)
        {
            byte[] tmp = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, tmp, 0, a.Length);
            Buffer.BlockCopy(b, 0, tmp, a.Length, b.Length);
            return tmp;
        }

        /// <summary>
        /// Two hex digits make one byte, the first being the high nibble: "A1" gives 0xA1 (161).
        /// GetHexVal maps only digits and uppercase A-F, so input must use uppercase letters.
        /// </summary>
        private byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            // Shifting right by one halves the length: 64 hex digits give 32 bytes.
            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }


        private bool IsPrintableCharacter(char candidate)
        {
            // Printables are all characters between ' ' (32) to '~' (126).
            return (candidate >= ' ' && candidate <= '~');
        }

        /// <summary>
        /// Subtracts 48 for codes below 58, so '0'..'9' give 0..9, and 55 otherwise, so 'A' (65)
        /// gives 10 and 'F' (70) gives 15. A lowercase 'a' (97) would give 42, which is why callers
        /// need uppercase hex.
        /// </summary>
        private int GetHexVal(char hex)
        {
            int val = (int)hex;
            //For uppercase A-F letters:
            return val - (val < 58 ? 48 : 55);
        }

        /// <summary>
        /// Parses the two captured hex digits and returns that code as a one-character string: the
        /// group "41" becomes "A".
        /// </summary>
        private String HexToStringMatchEvaluator(Match match)
        {
            return Convert.ToChar(int.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.AllowHexSpecifier)).ToString();
        }

        /// <summary>
        /// Turns bytes into a printable string. Printable ASCII passes through with backslash
        /// doubled, CR, tab and LF become \r, \t and \n, and every other byte becomes \x plus two
        /// lowercase hex digits, so 0x00 gives \x00 and 0xff gives \xff. EscapedStringToBin reads
        /// this form back.
        /// </summary>
        private string BinToEscapedString(byte[] input)
        {
            var o = new StringBuilder();
            foreach (byte b in input)
            {
                if (IsPrintableCharacter((char)b))
                {
                    o.Append(((char)b == '\\') ? "\\\\" : ((char)b).ToString()); // dual of the "\\\\" -> "\x5c" replacment below
                }
                else
                {
                    switch ((char)b)
                    {
                        case '\r':
                            // fall through
                        case '\t':
                            // fall through
                        case '\n':
                            // I could not find an in-place string replace that was human readable; maintaining
                            // the benefit of not changing the string type was preferred over inline modification.
                            // As such, these newlines etc., are dual'd out in EscasedStringToBin().
                            o.Append("\\" + ((char)b == '\r' ? 'r' : ((char)b == '\t' ? 't' : 'n')));
                            break;
                        default:
                            // Convert.ToString(b, 16) drops a leading zero, and PadLeft restores
                            // it: 0x05 gives "5", then "05".
                            o.Append("\\x" + Convert.ToString(b, 16).PadLeft(2, '0').ToLower());
                            break;
                    }
                }
            }
            return (o.ToString());
        }


        /// <summary>
        /// Every escape is normalised into \x form, the regex turns each \xNN into one char, and
        /// the low byte of each char is copied out. Two-digit escapes produce codes no higher than
        /// 0xff, so they fit in a byte.
        /// </summary>
        private byte[] EscapedStringToBin(string input)
        {
            // To make things easier, replace escaped non-printable characters into \x%%
            // notation, such as newline to \x0a, tab to \x09 etc.
            input = input.Replace("\\r", "\\x0d");
            input = input.Replace("\\t", "\\x09");
            input = input.Replace("\\n", "\\x0a");

            // if input contains the character string of "\\", it will assume you to want to represent the binary byte array of "\". This 
            // line will replace such representations into the binary form of "5c" as to not collide in the following operation.
            input = input.Replace("\\\\", "\\x5c");

            // This is not technically required as it is handled by the ASCII pass-through, so \x61 will still give "a" as
            // expected, this is however more fault-proof as .NET does not release multiple espaced strings, so "a\x0d\nb" will give
            // you "a" followed by a newline and then "b" in their out-most escaped format.
            
            var p = Regex.Replace(input, "\\\\x([0-9a-f][0-9a-f])", new MatchEvaluator(HexToStringMatchEvaluator), RegexOptions.IgnoreCase);
           
            // Sized after the regex pass, when each \xNN escape has become a single char. For
            // example, "a\x0ab" becomes 3 bytes.
            byte[] target = new byte[p.Length];

            int i = 0;
            // One could do this: target = Encoding.ASCII.GetBytes(p); this would however replace 
            // any none-ASCII characters with a 0x3f ("?"). As such, it is required to do this 
            // manually as any escated non-printable ASCII characters, etc., are already in \x%% 
            // hex format and not sent as raw characters at this point.
            foreach (char c in p.ToCharArray())
            {
                target[i] = (byte)c;
                i += 1;
            }

            return target;
        }



        /// <summary>
        /// Only the operation queue is serialized, not keys, file cache or session. If the queue
        /// was never created, the result is the JSON text for null.
        /// </summary>
        public String Serialize()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(_OperationList);
        }

        /// <summary>
        /// Replaces the queue with the one rebuilt by Json.NET from Text, bypassing the lazy
        /// creation in OperationList.
        /// </summary>
        public void Deserialize(string Text)
        {
            _OperationList = Newtonsoft.Json.JsonConvert.DeserializeObject<QueuedOperationList>(Text);
        }


        /// <summary>
        /// Uses the ENC_MK request as a probe. A 404 and a 200 each set a message, while Result
        /// mirrors the request. Any other status leaves Message unset.
        /// </summary>
        public IBLResult EncryptionSetupTest()
        {
            IBLResult returnValue = new BLResult();
            IBLResult<Model.ENC_MK.ENC_MKResult> result = GetENC_MK();
            returnValue.Result = result.Result;
            if (result.ResponseHttpStatusCode == HttpStatusCode.NotFound)
            {
                returnValue.Message = "Il sistema di cifratura non è inizializzato";
            }

            if (result.ResponseHttpStatusCode == HttpStatusCode.OK)
            {
                returnValue.Message = "Il sistema di cifratura è inizializzato";
            }

            return returnValue;
        }

        /// <summary>
        /// Wraps the master key under the passphrase: HMAC (key from username and passphrase hash)
        /// followed by the AES encryption under the PBKDF2 key; GetMK unwraps it.
        /// </summary>
        private byte[] WrapMK(string Username, string PassPhrase, byte[] MK_decrypted)
        {
            // The passphrase hash is a hex string that StringToByteArray turns into bytes, so it
            // must use uppercase hex digits, as GetHexVal requires.
            string strkey32 = crypto.HashString(PassPhrase);
            // The salt is the hash of the lowercased username, so user names differing only in
            // case derive the same key.
            string saltString = Convert.ToBase64String(crypto.HashBytes(Encoding.UTF8.GetBytes(Username.ToLower())));
            byte[] SecretKey = crypto.Pbkdf2(PassPhrase, saltString);

            byte[] DataSalt32 = StringToByteArray(strkey32);
            byte[] UsernameBytes = Encoding.UTF8.GetBytes(Username.ToLower());
            byte[] KeyR32Part = CombineBytes(UsernameBytes, DataSalt32);
            // The HMAC key is the hash of the lowercased username bytes followed by the passphrase
            // hash bytes. GetMK rebuilds it the same way to check the MAC.
            byte[] Key12RParts = crypto.HashBytes(KeyR32Part);

            byte[] MK_encrypted = crypto.Encrypt(MK_decrypted, SecretKey, null);

            byte[] mac = crypto.Hmac(MK_encrypted, Key12RParts);
            // The MAC comes first and the ciphertext after. GetMK reads the first 32 bytes as the
            // MAC and the next 64 as the ciphertext.
            return CombineBytes(mac, MK_encrypted);
        }

        /// <summary>
        /// Generates a new 32-byte master key and a 32-byte personal key. The personal key goes
        /// into a JSON keychain encrypted under MK, MK is wrapped under the passphrase, and both
        /// are sent. The keys stay in memory only if the server accepts the setup.
        /// </summary>
        public IBLResult<Model.Encryption.EncryptionSystemResult> EncryptionSetup(string Username, string PassPhrase)
        {
            string Kkeyc_str = Convert.ToBase64String(crypto.GenerateRandomKey(32));

            // The Base64 round trip leaves the generated bytes unchanged.
            byte[] MK_decrypted = Convert.FromBase64String(Convert.ToBase64String(crypto.GenerateRandomKey(32)));
            byte[] enc_keychain_decrypted = Convert.FromBase64String(Kkeyc_str);

            // Json.NET writes a byte[] as a Base64 string, which is why GetEzPersonal reads the
            // first property's value back through Convert.FromBase64String.
            string keychain = Newtonsoft.Json.JsonConvert.SerializeObject(new { ez_personal = enc_keychain_decrypted });

            byte[] ENC_MK_bytes = WrapMK(Username, PassPhrase, MK_decrypted);
            // Adding a space after each colon changes only the JSON whitespace. The Base64 value
            // contains no colon, so the key text stays intact.
            byte[] ENC_KeyChain_bytes = crypto.EncryptString(keychain.Replace(":", ": "), MK_decrypted, null);

            SecureDrive.Model.Encryption.SetupEncryptionSystemParams setupEncryptionSystemParams = new Model.Encryption.SetupEncryptionSystemParams();
            setupEncryptionSystemParams.enc_keychain = Convert.ToBase64String(ENC_KeyChain_bytes);
            setupEncryptionSystemParams.enc_mk = Convert.ToBase64String(ENC_MK_bytes);

            IBLResult<Model.Encryption.EncryptionSystemResult> result = BLManager.Instance.SetupEncryptionSystem(setupEncryptionSystemParams);
            if (result.Result == true)
            {
                this.MK = MK_decrypted;
                this.EZPersonal = enc_keychain_decrypted;
            }

            return result;

        }

        /// <summary>
        /// Fetches ENC_MK, recomputes the MAC from username and passphrase as WrapMK does, and
        /// decrypts only when it matches. A wrong passphrase therefore shows up as a MAC mismatch
        /// before any decryption. MK is set only when the plain text is exactly 32 bytes.
        /// </summary>
        public IBLResult GetMK(string Username, string PassPhrase)
        {
            
            BLResult returnValue = new BLResult();
            returnValue.Result = false;

            IBLResult<Model.ENC_MK.ENC_MKResult> result = BLManager.Instance.GetENC_MK();
            if (result.Result == true && result.Data != null)
            {
                byte[] ENC_MK_bytes = Convert.FromBase64String(result.Data.enc_mk);

                byte[] mac = (new List<byte>(ENC_MK_bytes)).GetRange(0, 32).ToArray();
                // GetRange(32, 64) takes exactly 64 bytes, so the stored value must be at least 96
                // bytes long, or ArgumentException is thrown.
                byte[] ENC_MK_bytes_remaining = (new List<byte>(ENC_MK_bytes)).GetRange(32, 64).ToArray();

                string saltString = Convert.ToBase64String(crypto.HashBytes(Encoding.UTF8.GetBytes(Username.ToLower())));
                byte[] SecretKey = crypto.Pbkdf2(PassPhrase, saltString);

                string strkey32 = crypto.HashString(PassPhrase);
                byte[] DataSalt32 = StringToByteArray(strkey32);
                byte[] UsernameBytes = Encoding.UTF8.GetBytes(Username.ToLower());
                byte[] KeyR32Part = CombineBytes(UsernameBytes, DataSalt32);
                byte[] Key12RParts = crypto.HashBytes(KeyR32Part);

                byte[] computedMac = crypto.Hmac(ENC_MK_bytes_remaining, Key12RParts);

                // Comparing the Base64 forms amounts to comparing the two MACs byte by byte.
                if (Convert.ToBase64String(mac) != Convert.ToBase64String(computedMac)){
                    returnValue.Message = "Il mac non è corretto";
                    return returnValue;
                }


                byte[] decryptedText = crypto.Decrypt(ENC_MK_bytes_remaining, SecretKey, null);

                if (decryptedText != null && decryptedText.Length == 32)
                {
                    this.MK = decryptedText;
                    returnValue.Result = true;
                }

            }

            return returnValue;
        }

        /// <summary>
        /// Changes the SecureVault passphrase: the master key, unwrapped with the old passphrase,
        /// is wrapped again under the new one and sent with ResetPassPhrase; the key stays the same.
        /// </summary>
        public IBLResult ChangePassPhrase(string Username, string OldPassPhrase, string NewPassPhrase)
        {
            // GetMK both checks the old passphrase and loads this.MK, which WrapMK then uses. A
            // wrong old passphrase returns GetMK's failure, and nothing is sent.
            IBLResult result = GetMK(Username, OldPassPhrase);
            if (result.Result != true)
            {
                return result;
            }

            Model.ResetPassPhrase.ResetPassPhraseParams param = new Model.ResetPassPhrase.ResetPassPhraseParams();
            // Same key, new wrapping: MK itself is unchanged, so the keychain and the DEKs stay
            // valid without being encrypted again.
            param.enc_mk = Convert.ToBase64String(WrapMK(Username, NewPassPhrase, this.MK));
            return ResetPassPhrase(param);
        }

        /// <summary>
        /// Fetches the encrypted keychain and decrypts it with MK. On success EZPersonal becomes
        /// the Base64-decoded value of the keychain's first property. A failed fetch or a failed
        /// decryption raises MKExpired, which clears MK and EZPersonal as well.
        /// </summary>
        public IBLResult GetEzPersonal()
        {

            BLResult returnValue = new BLResult();
            returnValue.Result = false;

            IBLResult<Model.ENC_Keychain.ENC_KeychainResult> result = BLManager.Instance.GetENC_Keychain();
            if (result.Result == true && result.Data != null)
            {
                byte[] enc_keychain = Convert.FromBase64String(result.Data.enc_keychain);
                
                byte[] decryptedKeyChain = this.crypto.Decrypt(enc_keychain, this.MK, null);
                
                if (decryptedKeyChain != null)
                {
                    // Casting the first JProperty to string gives the property's value, the Base64
                    // text EncryptionSetup wrote for ez_personal.
                    JObject keychain = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(Encoding.UTF8.GetString(decryptedKeyChain, 0, decryptedKeyChain.Length));

                    this.EZPersonal = Convert.FromBase64String((string)keychain.First);
                    returnValue.Result = true;
                }
                else
                {
                    OnMKExpired(EventArgs.Empty);
                }
            }
            else
            {
                OnMKExpired(EventArgs.Empty);
            }

            return returnValue;
        }



        /// <summary>
        /// Creates the share, reads it back for its download link, and mails the link when there
        /// are recipients. Each step runs only if the one before succeeded, and the message names
        /// the step that failed. A mail failure keeps Data filled and leaves isInviata unset.
        /// </summary>
        public IBLResult<Model.PublicShareEntity.ShareAndSendResult> CreateAndShareFile(Model.PublicShareEntity.ICreatePublicShareParams Createparam, Model.PublicShareEntity.IShareMailParams param)
        {

            Model.PublicShareEntity.CreatePublicShareParams publicshareparam = new Model.PublicShareEntity.CreatePublicShareParams();
            publicshareparam.pathname = Createparam.pathname;
            publicshareparam.sharing_password = Createparam.sharing_password;
            publicshareparam.duration = Createparam.duration;
            IBLResult<Model.PublicShareEntity.CreatePublicShareResult> resultCreateShare = CreatePublicShare(publicshareparam);
            
            BLResult<Model.PublicShareEntity.ShareAndSendResult> returnValue = new BLResult<Model.PublicShareEntity.ShareAndSendResult>();
            returnValue.Result = true;
            returnValue.Message = "";
            // When creation succeeds, Data must be non-null, since id is read without a check.
            if (resultCreateShare.Result != false && resultCreateShare.Data.id != null)
            {
                IBLResult<Model.PublicShareEntity.GetPublicShareEntityResult> resultGetShare = GetPublicShareEntity(resultCreateShare.Data.id);
                returnValue.ResponseHttpStatusCode = resultGetShare.ResponseHttpStatusCode;
                if (resultGetShare.Result != false && resultGetShare.Data.download_url != null)
                {
                    returnValue.Data = new Model.PublicShareEntity.ShareAndSendResult();
                    returnValue.Data.download_url = resultGetShare.Data.download_url;
                    returnValue.Data.lmtime = resultGetShare.Data.lmtime;
                    returnValue.Data.etag = resultGetShare.Data.etag;
                    returnValue.Data.file = resultGetShare.Data.file;
                    returnValue.Data.size = resultGetShare.Data.size;
                    returnValue.Data.shared_enc_dek = resultGetShare.Data.shared_enc_dek;
                    returnValue.Data.shareid = resultCreateShare.Data.id;

                    // recipients must not be null. An empty list skips the mail and sets isInviata
                    // to false.
                    if (param.recipients.Count != 0)
                    {
                        Model.PublicShareEntity.ShareMailParams tempparam = new Model.PublicShareEntity.ShareMailParams();
                        tempparam.recipients = param.recipients;
                        tempparam.message = param.message;

                        IBLResult ressendmail = SendPublicSharingLinkMail(resultCreateShare.Data.id, tempparam);

                        if (ressendmail.Result == false)
                        {
                            returnValue.Result = false;
                            returnValue.Message = "Si è verificato un errore durante l'invio della mail";
                        }else
                        
                            returnValue.Data.isInviata = true;
                    }else
                    {
                        returnValue.Data.isInviata = false;
                    }



                }
                else
                {
                    returnValue.Result = false;
                    returnValue.Message = "Si è verificato un errore durante il recupero del link di condivisione";
                }

            }
            else
            {
                returnValue.Result = false;
                returnValue.Message = "Si è verificato un errore durante la creazione del link";
            }
            return returnValue;

        }

        /// <summary>
        /// Same sequence as CreateAndShareFile, applied to an existing share id after
        /// UpdatePublicShare. shareid is not set in Data here, since the caller already knows it.
        /// </summary>
        public IBLResult<Model.PublicShareEntity.ShareAndSendResult> UpdatePublicShareAndSend(string id, Model.PublicShareEntity.IUpdatePublicShareParams UpdateP, Model.PublicShareEntity.IShareMailParams param)
        {

            IBLResult resultModifyShare = UpdatePublicShare(id, UpdateP);

            BLResult<Model.PublicShareEntity.ShareAndSendResult> returnValue = new BLResult<Model.PublicShareEntity.ShareAndSendResult>();
            returnValue.Result = true;
            returnValue.Message = "";
            if (resultModifyShare.Result != false)
            {
                IBLResult<Model.PublicShareEntity.GetPublicShareEntityResult> resultGetShare = GetPublicShareEntity(id);
                returnValue.ResponseHttpStatusCode = resultGetShare.ResponseHttpStatusCode;
                if (resultGetShare.Result != false && resultGetShare.Data.download_url != null)
                {
                    returnValue.Data = new Model.PublicShareEntity.ShareAndSendResult();
                    returnValue.Data.download_url = resultGetShare.Data.download_url;
                    returnValue.Data.lmtime = resultGetShare.Data.lmtime;
                    returnValue.Data.etag = resultGetShare.Data.etag;
                    returnValue.Data.file = resultGetShare.Data.file;
                    returnValue.Data.size = resultGetShare.Data.size;
                    returnValue.Data.shared_enc_dek = resultGetShare.Data.shared_enc_dek;


                    // As in CreateAndShareFile, an empty recipient list skips the mail and sets
                    // isInviata to false, and a failed mail sets Result false with Data kept.
                    if (param.recipients.Count != 0)
                    {
                        Model.PublicShareEntity.ShareMailParams tempparam = new Model.PublicShareEntity.ShareMailParams();
                        tempparam.recipients = param.recipients;
                        tempparam.message = param.message;

                        IBLResult ressendmail = SendPublicSharingLinkMail(id, tempparam);

                        if (ressendmail.Result == false)
                        {
                            returnValue.Result = false;
                            returnValue.Message = "Si è verificato un errore durante l'invio della mail";
                        }
                        else
                            returnValue.Data.isInviata = true;
                    }
                    else
                    {
                        returnValue.Data.isInviata = false;
                    }



                }
                else
                {
                    returnValue.Result = false;
                    returnValue.Message = "Si è verificato un errore durante il recupero del link di condivisione";
                }

            }
            else
            {
                returnValue.Result = false;
                returnValue.Message = "Si è verificato un errore durante la modifica della condivisione";
            }
            return returnValue;
        }

        /// <summary>
        /// Finds a share by id in the full list. A failed list request counts as empty, so an
        /// unknown id and a failed request both give Result false with no message. If ids repeat,
        /// the last match wins.
        /// </summary>
        public IBLResult<Model.PublicShareEntity.PublicShareFile> GetPublicShareFile(string shareid)
        {
            IBLResult<List<Model.PublicShareEntity.PublicShareFile>> result = GetListPublicShares();

            BLResult<Model.PublicShareEntity.PublicShareFile> returnValue = new BLResult<Model.PublicShareEntity.PublicShareFile>();
            returnValue.Data = null;
            returnValue.Result = true;

            List<Model.PublicShareEntity.PublicShareFile> lps = new List<Model.PublicShareEntity.PublicShareFile>();
            if (result.Data != null)
            {
                lps.AddRange(result.Data);
            }
            foreach (Model.PublicShareEntity.PublicShareFile ps in lps)
            {
                if (ps.id == shareid)
                {
                    returnValue.Data = new Model.PublicShareEntity.PublicShareFile();
                    returnValue.Data.created_on = ps.created_on;
                    returnValue.Data.download_count = ps.download_count;
                    returnValue.Data.expired = ps.expired;
                    returnValue.Data.expires_on = ps.expires_on;
                    returnValue.Data.file_status = ps.file_status;
                    returnValue.Data.id = ps.id;
                    returnValue.Data.pathname = ps.pathname;
                }
            }
            if (returnValue.Data == null)
            {
                returnValue.Result = false;
            }
            return returnValue;
        }


    }
}
