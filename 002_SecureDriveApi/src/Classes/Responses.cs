/*
 * Declares the JSON shapes the API client reads from the server's replies, plus the body it sends
 * when declaring a file operation. ApiManager deserializes replies into these types with
 * Newtonsoft.Json. Each property binds to the JSON field of the same name, ignoring case.
 */
using System;
using System.Collections.Generic;
using SecureDrive.Api.Classes.Proof;
using SecureDrive.Api.Interfaces.Operations;

namespace SecureDrive.Api.Classes
{
    /// <summary>
    /// Context handed back on login and password change.
    /// </summary>
    public class AuthenticationContextResponse
    {
        /// <summary>
        /// Passed back through the context overloads of Login and ChangePassword.
        /// </summary>
        public string context { get; set; }
    }

    public class GetSupportedProtocolVersionsResponse
    {
        public List<string> SupportedProtocolVersionsList { get; set; }
    }

    public class FileCountResponse
    {
        public int Count { get; set; }
    }

    /// <summary>
    /// Pre-signed download link with its proof and, for vault files, the IV and wrapped DEK.
    /// </summary>
    public class DownloadTokenResponse
    {
        public string download_url { get; set; }
        public long expires { get; set; }
        public ProofOfIntegrity proof { get; set; }
        public string encryption_iv { get; set; }
        public string encryption_dek { get; set; }
    }

    public class BlacklistResponse
    {
        public List<string> folders { get; set; }
        public List<string> file_patterns { get; set; }
        public List<string> contains { get; set; }
        public List<string> extensions { get; set; }
        public List<string> endswith { get; set; }
    }

    /// <summary>
    /// Body of an operation declaration (the Api twin of Model's OperationRequestParams).
    /// </summary>
    public class DeclareOperationRequestParams : IOperationRequestParams
    {
        public string operation { get; set; }
        public string pathname { get; set; }
        public string paired_pathname { get; set; }
        public string content_md5 { get; set; }
        public string content_type { get; set; }
        /// <summary>
        /// An int, so a declared length can be at most 2147483647 bytes.
        /// </summary>
        public int content_length { get; set; }
        public string encryption_iv { get; set; }
        public string encryption_dek { get; set; }
        public int version_id { get; set; }
    }

    public class DeclareOperationRequestResponse
    {
        public string upload_url { get; set; }
        public ProofOfIntegrity proof { get; set; }
    }

    public class UpdateOperationRequestResponse
    {
        /// <summary>
        /// Here the proof is a plain string, whereas the declare and download replies carry a
        /// ProofOfIntegrity object.
        /// </summary>
        public string proof { get; set; }
    }

    public class DeclaredRequestResponse
    {
        public int request_id { get; set; }
        public string last_commit_basis { get; set; }
        /// <summary>
        /// Newtonsoft matches names ignoring case, so a JSON field last_commit_ts fills this
        /// property despite the capital L.
        /// </summary>
        public DateTime Last_commit_ts { get; set; }
    }

    public class RobohashResponse
    {
        /// <summary>
        /// Newtonsoft reads a byte[] from a base64 JSON string.
        /// </summary>
        public byte[] image { get; set; }
    }

    public class PublicShareResponse
    {
        /// <summary>
        /// This is the id that ApiManager's share calls put into their paths as share_id.
        /// </summary>
        public string id { get; set; }
    }
}

namespace SecureDrive.Api.Classes.Encryption
{
    using System.Collections.Generic;

    public class EncryptionSystemResponse
    {
        public string enc_mk { get; set; }
        public string enc_keychain { get; set; }
    }

    /// <summary>
    /// Object key to [IV, wrapped DEK].
    /// </summary>
    public class EncryptionResponse
    {
        /// <summary>
        /// Each byte[] arrives as a base64 JSON string, which Newtonsoft decodes.
        /// </summary>
        public Dictionary<string, List<byte[]>> IVs_DEKs { get; set; }
    }

    public class ENC_MKResponse
    {
        public string enc_mk { get; set; }
        public double set_on { get; set; }
    }

    public class ENC_KeychainResponse
    {
        public string enc_keychain { get; set; }
    }
}
