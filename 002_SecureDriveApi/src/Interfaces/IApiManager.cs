/*
 * Declares every server call the client makes, each returning an IApiResult with a success flag, a
 * message and an HTTP status, plus typed data where the call yields any. BaseUrl and Cookies are
 * settable state on the manager rather than per-call parameters. Calls cover login and client
 * linking, account and service details, file listing and search, downloads, operation and commit
 * handling, encryption setup and public shares.
 */
using SecureDrive.Api.Classes;
using SecureDrive.Api.Classes.ClientList;
using SecureDrive.Api.Classes.ConnectedClient;
using SecureDrive.Api.Classes.FileList;
using SecureDrive.Api.Interfaces.FileList;
using SecureDrive.Api.Interfaces.Login;
using SecureDrive.Api.Interfaces.Operations;
using SecureDrive.Api.Interfaces.Password;
using System.Collections.Generic;
using SecureDrive.Api.Interfaces.Encryption;
using SecureDrive.Api.Classes.Encryption;
using SecureDrive.Api.Interfaces.Search;
using SecureDrive.Api.Classes.Search;
using SecureDrive.Api.Classes.Basis;
using SecureDrive.Api.Interfaces.PublicShare;
using SecureDrive.Api.Classes.PublicShare;
using SecureDrive.Api.Interfaces.ResetPassPhrase;
using SecureDrive.Api.Interfaces;
using SecureDrive.Api.Interfaces.LoginChallenge;
using SecureDrive.Api.Interfaces.LinkingClient;

namespace SecureDrive.Api.Interfaces
{

    public interface IApiManager
    {
        string BaseUrl { get; set; }
        Dictionary<string, string> Cookies { get; set; }

        IApiResult<AuthenticationContextResponse> GetAuthenticationContext();
        /// <summary>
        /// This overload takes a context string and the one below omits it; ChangePassword has the
        /// same pair.
        /// </summary>
        IApiResult Login(ILoginParams loginParms, string context);
        IApiResult Login(ILoginParams loginParms);
        IApiResult Logout();
        IApiResult ChangePassword(IPasswordChangeInput PasswordChangeParms);
        IApiResult ChangePassword(IPasswordChangeInput input, string context);
        IApiResult<LinkingClientReponse> LinkNewClient(ILinkingClient linkingClient);
        IApiResult UnlinkClient(int client_id);
        /// <summary>
        /// Returns a ChallengeResponse, which implements ILoginChallenge, the parameter type of
        /// ClientLoginChallengeResponse, so the returned object's type fits that call.
        /// </summary>
        IApiResult<ChallengeResponse> ClientLoginChallengeRequest(string username, int client_id);
        IApiResult ClientLoginChallengeResponse(int client_id, ILoginChallenge loginChallenge);
        IApiResult<GetSupportedProtocolVersionsResponse> GetSupportedProtocolVersions();
        IApiResult<Classes.ServiceParameter.ServiceParameterResponse> GetServiceParameters();
        IApiResult<AccountResponse> GetAccountInformation();
        /// <summary>
        /// Typed as object, so callers must inspect or convert the result before using it.
        /// </summary>
        IApiResult<object> GetLastBasis();
        IApiResult<Classes.FileList.FileList> GetFilesList(IFileListParams fileListParams);
        IApiResult<List<Classes.ClientList.Client>> GetClientList(bool include_unlinked);
        IApiResult<ConnectedClientList> GetConnectedClients();
        /// <summary>
        /// path defaults to "/" when omitted.
        /// </summary>
        IApiResult<FileCountResponse> GetFileCount(string path = "/");
        IApiResult<SearchList> Search(ISearchParams searchListParams);
        IApiResult<DownloadTokenResponse> GetDownloadToken(string object_key);
        /// <summary>
        /// Takes a full URL rather than an object key; GetDownloadToken is the call that takes the
        /// key.
        /// </summary>
        IApiResult<byte[]> DownloadFile(string URL);
        IApiResult<BlacklistResponse> GetBlackList();
        /// <summary>
        /// Takes a request id plus operation parameters, while UpdateOperationRequest takes only
        /// the id.
        /// </summary>
        IApiResult<DeclareOperationRequestResponse> GetOperationRequest(int request_id, IOperationRequestParams operationRequestParams);
        IApiResult<UpdateOperationRequestResponse> UpdateOperationRequest(int request_id);
        IApiResult<DeclaredRequestResponse> GetDeclaredRequest();
        /// <summary>
        /// Returns object, like GetLastBasis; RequestCommitPendingResponse and
        /// RequestCommitSuccessResponse are the commit result classes in this library.
        /// </summary>
        IApiResult<object> GetRequestCommit(IRequestCommitInput RequestCommit);
        /// <summary>
        /// commit_data_id is a string here, though RequestCommitPendingResponse holds it as an int.
        /// </summary>
        IApiResult<object> GetCommitRecovery(string commit_data_id);
        IApiResult<RobohashResponse> GetRobohash(string hash);
        IApiResult<EncryptionSystemResponse> SetupEncryptionSystem(ISetupEncryptionSystemParams setupEncryptionSystemParams);
        IApiResult<EncryptionResponse> GetEncryption(IEncryptionInput encryptionParams);
        IApiResult ResetPassPhrase(IResetPassPhraseInput param);
        IApiResult<ENC_MKResponse> GetENC_MK();
        IApiResult<ENC_KeychainResponse> GetENC_Keychain();
        IApiResult ResetEncryptionSystem();

        IApiResult<PublicSharingEntryResponse> GetPublicShareEntity(string share_id);
        IApiResult<PublicShareResponse> CreatePublicShare(IPublicShareInput param);
        IApiResult UpdatePublicShare(string share_id, IUpdatePublicShareInput param);
        IApiResult<List<PublicShareFile>> GetListPublicShares();
        IApiResult DeletePublicShare(string share_id);
        IApiResult DeleteAllExpiredPublicShare();
        IApiResult DeleteAllInvalidPublicShare();
        IApiResult SendPublicSharingLinkMail(string share_id, IShareMailInput param);
        /// <summary>
        /// The only member that returns no IApiResult; it returns nothing.
        /// </summary>
        void ClearCookies();
    }
}
