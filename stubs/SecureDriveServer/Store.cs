// Stand-in for the SecureDrive service: the in-memory state (accounts, files, devices, sessions,
// declared operations, commits, shares, vault keys) and the basis of a file set.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SecureDriveServer;

public class FileEntry
{
    public byte[] Data = [];
    public string Etag;
    public long LmTime;
    public string Iv, Dek;
    public long Size => Data.Length;
}

public class DeviceClient
{
    public int Id;
    public string Hostname, Platform, PublicKey, Challenge;
    public bool Linked = true;
    public DateTime LinkDate;
    public DateTime? LastLogin;
}

public class DeclaredOp
{
    public int RequestId;
    public string Operation, Pathname, Paired, ContentMd5, Iv, Dek, UploadToken;
    public byte[] Uploaded;
}

public class Share
{
    public string Id, Pathname, SharedEncDek, Etag;
    public long CreatedOn, ExpiresOn;
    public int DownloadCount;
}

public class CommitRecord
{
    public int Id, ClientId;
    public string Basis;
    public long Timestamp;
}

public class Account
{
    public int Id;
    public string Username, Password, Email;
    public long Quota, Created;
    public DateTime Expiration;
    public SortedDictionary<string, FileEntry> Files = new(StringComparer.Ordinal);
    public List<DeviceClient> Clients = [];
    public Dictionary<int, DeclaredOp> Ops = [];
    public List<CommitRecord> Commits = [];
    public Dictionary<string, Share> Shares = [];
    public string EncMk, EncKeychain;
    public double SetOn;
    public string Basis => Store.BasisOf(Files);
}

public record Session(Account Account, int ClientId);

public class Store
{
    public List<Account> Accounts = [];
    public Dictionary<string, Session> Sessions = [];
    public Dictionary<string, (Account Account, DeclaredOp Op)> Uploads = [];
    public Dictionary<string, (byte[] Data, long Expires)> Downloads = [];
    int lastClientId, lastCommitId;

    public int NextClientId() => ++lastClientId;
    public int NextCommitId() => ++lastCommitId;

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    public static string Rand(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
    public static string Md5Hex(byte[] data) => Convert.ToHexString(MD5.HashData(data ?? [])).ToLowerInvariant();
    public static string Sha256Hex(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    /// <summary>Lower-case hex SHA-256 over the sorted "key:etag\n" lines of the file set.</summary>
    public static string BasisOf(SortedDictionary<string, FileEntry> files) =>
        Sha256Hex(string.Concat(files.Select(f => f.Key + ":" + f.Value.Etag + "\n")));

    public static FileEntry NewEntry(byte[] data, string iv = null, string dek = null) =>
        new() { Data = data ?? [], Etag = Md5Hex(data), LmTime = Now(), Iv = iv, Dek = dek };

    class AccountSeed
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public long Quota { get; set; }
        public DateTime? Expiration_date { get; set; }
        public Dictionary<string, string> Files { get; set; }
    }

    public static Store Load(string path)
    {
        var opts = new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip };
        var seeds = JsonSerializer.Deserialize<List<AccountSeed>>(File.ReadAllText(path), opts);
        var store = new Store();
        foreach (var s in seeds)
        {
            var acc = new Account
            {
                Id = store.Accounts.Count + 1, Username = s.Username, Password = s.Password, Email = s.Email, Quota = s.Quota,
                Created = Now(), Expiration = s.Expiration_date ?? DateTime.UtcNow.Date.AddYears(1)
            };
            foreach (var f in s.Files ?? [])
                acc.Files[f.Key] = NewEntry(f.Key.EndsWith('/') ? [] : Encoding.UTF8.GetBytes(f.Value ?? ""));
            acc.Files.TryAdd("SecureVault/", NewEntry([])); // the service gives every account its SecureVault folder
            store.Accounts.Add(acc);
        }
        return store;
    }
}
