// Stand-in for the SecureDrive service: the REST paths of the SecureDrive protocol
// (shared/notes/core-gaps.md 6.1 and the agreed protocol decisions), served on 127.0.0.1.
// Start: dotnet run --project stubs/SecureDriveServer -- --urls http://127.0.0.1:5080
// (optional: --accounts <path to an accounts.json>).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SecureDriveServer;

record LoginBody(string Username, string Password, string Context);
record PasswordBody(string Old_password, string New_password, string Context);
record LinkBody(string PublicKey, string Platform, string Hostname);
record ChallengeBody(string Username, string Challenge_response);
record DeclareBody(string Operation, string Pathname, string Paired_pathname, string Content_md5, string Content_type,
    long Content_length, string Encryption_iv, string Encryption_dek, int Version_id);
record CommitBody(List<int> Achieved_operations, string From_basis);
record KeyBody(string Object_key);
record KeysBody(List<string> Object_key);
record SearchBody(string Query, int Order_by, bool Reverse);
record VaultBody(string Enc_mk, string Enc_keychain);
record ShareBody(string Pathname, string Shared_enc_dek, long Duration);
record MailBody(List<string> Recipients, string Message);

public static class Program
{
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null, DictionaryKeyPolicy = null };
    const string Cookie = "sdsession", MetaPrefix = "x-sd-meta-";
    const int MaxDevices = 5;

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the service (not started), so a test can host it in-process.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 110L * 1024 * 1024);
        var app = builder.Build();
        var store = Store.Load(builder.Configuration["accounts"] ?? Path.Combine(AppContext.BaseDirectory, "accounts.json"));
        var gate = new SemaphoreSlim(1);

        // One request at a time: the state is plain collections. A malformed JSON body is a 400.
        app.Use(async (ctx, next) =>
        {
            await gate.WaitAsync();
            try { await next(ctx); }
            catch (JsonException) when (!ctx.Response.HasStarted) { ctx.Response.StatusCode = 400; }
            finally { gate.Release(); }
        });

        var open = app.MapGroup("api");
        var api = app.MapGroup("api").AddEndpointFilter(async (ic, next) =>
        {
            var c = ic.HttpContext;
            if (!c.Request.Cookies.TryGetValue(Cookie, out var id) || !store.Sessions.TryGetValue(id, out var s)) return Results.Unauthorized();
            c.Items["s"] = s;
            return await next(ic);
        });

        // --- authentication, devices, sessions
        open.MapGet("auth/context", () => J(new { context = Store.Rand(16) }));
        open.MapPost("auth/login", async (HttpContext c) =>
        {
            var b = await Body<LoginBody>(c);
            var acc = FindAccount(store, b.Username);
            if (string.IsNullOrEmpty(b.Password) || acc == null || acc.Password != b.Password) return Results.Unauthorized();
            StartSession(store, c, acc, 0);
            return Results.Ok();
        });
        open.MapPost("auth/logout", (HttpContext c) =>
        {
            if (c.Request.Cookies.TryGetValue(Cookie, out var id)) store.Sessions.Remove(id);
            return Results.Ok();
        });
        api.MapPost("auth/password", async (HttpContext c) =>
        {
            var b = await Body<PasswordBody>(c);
            var acc = S(c).Account;
            if (b.Old_password != acc.Password) return Results.Unauthorized();
            if (string.IsNullOrEmpty(b.New_password)) return Results.BadRequest();
            acc.Password = b.New_password;
            return Results.Ok();
        });
        api.MapPost("clients", async (HttpContext c) =>
        {
            var b = await Body<LinkBody>(c);
            var acc = S(c).Account;
            try { using var rsa = RSA.Create(); rsa.ImportFromPem(b.PublicKey); }
            catch (Exception e) when (e is ArgumentException or CryptographicException) { return Results.BadRequest(); }
            if (acc.Clients.Count(d => d.Linked) >= MaxDevices) return Results.StatusCode(412);
            var d = new DeviceClient { Id = store.NextClientId(), Hostname = b.Hostname, Platform = b.Platform, PublicKey = b.PublicKey, LinkDate = DateTime.UtcNow };
            acc.Clients.Add(d);
            return J(new { client_id = d.Id });
        });
        api.MapDelete("clients/{id:int}", (HttpContext c, int id) =>
        {
            var d = S(c).Account.Clients.Find(x => x.Id == id);
            if (d == null) return Results.NotFound();
            d.Linked = false;
            d.Challenge = null;
            foreach (var k in store.Sessions.Where(s => s.Value.ClientId == id).Select(s => s.Key).ToList()) store.Sessions.Remove(k);
            return Results.Ok();
        });
        api.MapGet("clients", (HttpContext c) =>
        {
            bool all = bool.TryParse(c.Request.Query["include_unlinked"], out var v) && v;
            return J(S(c).Account.Clients.Where(d => d.Linked || all).Select(d => new
            {
                id = d.Id, hostname = d.Hostname, platform = d.Platform, status = d.Linked ? "LINKED" : "UNLINKED",
                connected = Connected(store, d.Id), last_login = d.LastLogin, link_date = (DateTime?)d.LinkDate
            }));
        });
        api.MapGet("clients/connected", (HttpContext c) => J(new
        {
            connected_clients = S(c).Account.Clients.Where(d => d.Linked && Connected(store, d.Id)).Select(d => ClientInfo(S(c).Account, d.Id)),
            pending_commit = (int?)null
        }));
        open.MapPost("clients/{id:int}/challenge", async (HttpContext c, int id) =>
        {
            var b = await Body<ChallengeBody>(c);
            var d = FindAccount(store, b.Username)?.Clients.Find(x => x.Id == id);
            if (d == null || !d.Linked) return Results.StatusCode(412);
            d.Challenge = Store.Rand(32);
            return J(new { challenge_response = d.Challenge });
        });
        open.MapPost("clients/{id:int}/challenge/response", async (HttpContext c, int id) =>
        {
            var b = await Body<ChallengeBody>(c);
            var acc = store.Accounts.Find(a => a.Clients.Any(x => x.Id == id));
            var d = acc?.Clients.Find(x => x.Id == id);
            if (d == null || !d.Linked) return Results.StatusCode(412);
            var challenge = d.Challenge;
            d.Challenge = null; // one answer per challenge
            if (challenge == null || !Verify(d.PublicKey, challenge, b.Challenge_response)) return Results.Unauthorized();
            d.LastLogin = DateTime.UtcNow;
            StartSession(store, c, acc, d.Id);
            return Results.Ok();
        });

        // --- service and account information
        open.MapGet("protocol/versions", () => J(new { SupportedProtocolVersionsList = new[] { "1.0" } }));
        open.MapGet("service/parameters", () => J(new
        {
            protocol = new { max_requests_per_transaction = 50, max_file_size = 104857600L },
            storage = new { metadata_prefix = MetaPrefix }
        }));
        open.MapGet("blacklist", () => J(new
        {
            folders = Array.Empty<string>(), file_patterns = Array.Empty<string>(), contains = Array.Empty<string>(),
            extensions = new[] { ".tmp" }, endswith = new[] { "~" }
        }));
        open.MapGet("robohash/{hash}", (string hash) => J(new { image = Proofs.Robohash(hash) }));
        api.MapGet("account", (HttpContext c) =>
        {
            var a = S(c).Account;
            return J(new
            {
                id = a.Id, email = a.Email, role = "USER", status = 2 /* ACTIVE */, max_quota = a.Quota, used_space = a.Files.Values.Sum(f => f.Size),
                versioning_used_space = 0L, expiration_date = a.Expiration, using_encryption = a.EncMk != null
            });
        });

        // --- file set, search, downloads
        api.MapGet("basis", (HttpContext c) => J(LastCommit(S(c).Account)));
        api.MapGet("files", (HttpContext c) =>
        {
            var a = S(c).Account;
            int depth = int.TryParse(c.Request.Query["depth"], out var dp) ? dp : -1;
            return J(new
            {
                files_list = Under(a, c.Request.Query["path"], depth).Select(f => new { key = f.Key, etag = f.Value.Etag, size = f.Value.Size, lmtime = f.Value.LmTime }),
                last_commit = LastCommit(a)
            });
        });
        api.MapGet("files/count", (HttpContext c) => J(new { Count = Under(S(c).Account, c.Request.Query["path"], -1).Count(f => !f.Key.EndsWith('/')) }));
        api.MapPost("search", async (HttpContext c) =>
        {
            var b = await Body<SearchBody>(c);
            var hits = S(c).Account.Files.Where(f => f.Key.Contains(b.Query ?? "", StringComparison.OrdinalIgnoreCase));
            hits = b.Order_by switch
            {
                0 => hits.OrderBy(f => f.Value.LmTime),
                2 => hits.OrderBy(f => f.Value.Size),
                _ => hits.OrderBy(f => f.Key, StringComparer.OrdinalIgnoreCase)
            };
            if (b.Reverse) hits = hits.Reverse();
            return J(new { fileList = hits.Select(f => new { key = f.Key, etag = f.Value.Etag, size = f.Value.Size, lmtime = DateTimeOffset.FromUnixTimeSeconds(f.Value.LmTime).UtcDateTime }) });
        });
        api.MapPost("files/download-token", async (HttpContext c) =>
        {
            var b = await Body<KeyBody>(c);
            var a = S(c).Account;
            if (b.Object_key == null || !a.Files.TryGetValue(b.Object_key, out var f)) return Results.NotFound();
            long now = Store.Now(), expires = now + 3600;
            foreach (var k in store.Downloads.Where(x => x.Value.Expires < now).Select(x => x.Key).ToList()) store.Downloads.Remove(k);
            var token = Store.Rand(24);
            store.Downloads[token] = (f.Data, expires);
            return J(new
            {
                download_url = Base(c) + "storage/download/" + token, expires, encryption_iv = f.Iv, encryption_dek = f.Dek,
                proof = Proofs.Build("GET", b.Object_key, a.Basis, new Dictionary<string, string> { [b.Object_key] = f.Etag })
            });
        });
        app.MapGet("storage/download/{token}", (string token) =>
            store.Downloads.TryGetValue(token, out var d) && d.Expires >= Store.Now() ? Results.Bytes(d.Data, "application/octet-stream") : Results.NotFound());

        // --- declared operations, uploads, commits
        api.MapPut("operations/{id:int}", async (HttpContext c, int id) =>
        {
            var b = await Body<DeclareBody>(c);
            var a = S(c).Account;
            var op = b.Operation?.ToUpperInvariant();
            if (op is not ("PUT" or "DELETE" or "COPY") || string.IsNullOrEmpty(b.Pathname) || (op == "COPY" && string.IsNullOrEmpty(b.Paired_pathname)))
                return Results.BadRequest();
            if (a.Ops.Remove(id, out var old) && old.UploadToken != null) store.Uploads.Remove(old.UploadToken); // re-declared: overwrite
            var d = new DeclaredOp
            {
                RequestId = id, Operation = op, Pathname = b.Pathname, Paired = b.Paired_pathname, ContentMd5 = b.Content_md5,
                Iv = b.Encryption_iv, Dek = b.Encryption_dek
            };
            if (op == "PUT") store.Uploads[d.UploadToken = Store.Rand(24)] = (a, d);
            a.Ops[id] = d;
            return J(new { upload_url = d.UploadToken == null ? null : Base(c) + "storage/upload/" + d.UploadToken, proof = ProofOf(a, d) });
        });
        api.MapPost("operations/{id:int}/update", (HttpContext c, int id) =>
            S(c).Account.Ops.TryGetValue(id, out var d) ? J(new { proof = JsonSerializer.Serialize(ProofOf(S(c).Account, d), Json) }) : Results.NotFound());
        api.MapGet("operations/declared", (HttpContext c) =>
        {
            var a = S(c).Account;
            return J(new
            {
                request_id = a.Ops.Keys.DefaultIfEmpty(0).Max(), last_commit_basis = a.Basis,
                Last_commit_ts = DateTimeOffset.FromUnixTimeSeconds(a.Commits.LastOrDefault()?.Timestamp ?? a.Created).UtcDateTime
            });
        });
        app.MapPut("storage/upload/{token}", async (HttpContext c, string token) =>
        {
            if (!store.Uploads.TryGetValue(token, out var u)) return Results.NotFound();
            var ms = new MemoryStream();
            await c.Request.Body.CopyToAsync(ms);
            var data = ms.ToArray();
            byte[] given;
            try { given = Convert.FromBase64String(c.Request.Headers["Content-MD5"].ToString()); } catch (FormatException) { given = []; }
            if (!given.AsSpan().SequenceEqual(MD5.HashData(data))) return Results.Text("Content-MD5 does not match the body", statusCode: 400);
            u.Op.Uploaded = data;
            u.Op.Iv = (string)c.Request.Headers[MetaPrefix + "encryption-iv"] ?? u.Op.Iv;
            u.Op.Dek = (string)c.Request.Headers[MetaPrefix + "encryption-dek"] ?? u.Op.Dek;
            return Results.Ok();
        });
        api.MapPost("commit", async (HttpContext c) =>
        {
            var b = await Body<CommitBody>(c);
            var s = S(c);
            var a = s.Account;
            if (b.From_basis != a.Basis) return Results.Conflict();
            var ops = (b.Achieved_operations ?? []).Select(id => a.Ops.GetValueOrDefault(id)).ToList();
            if (ops.Any(o => o == null || (o.Operation == "PUT" && o.Uploaded == null && !o.Pathname.EndsWith('/')))) return Results.BadRequest();
            // Applied to a copy, so a failing operation leaves the file set untouched; a COPY reads its
            // source from the set as it stands, else from the set the commit started from.
            var files = new SortedDictionary<string, FileEntry>(a.Files, StringComparer.Ordinal);
            foreach (var o in ops)
            {
                if (o.Operation == "PUT") files[o.Pathname] = Store.NewEntry(o.Uploaded, o.Iv, o.Dek);
                else if (o.Operation == "DELETE") files.Remove(o.Pathname);
                else if (files.TryGetValue(o.Paired, out var src) || a.Files.TryGetValue(o.Paired, out src)) files[o.Pathname] = Store.NewEntry(src.Data, src.Iv, src.Dek);
                else if (o.Paired.EndsWith('/')) files[o.Pathname] = Store.NewEntry(null); // a folder only implied by its files
                else return Results.BadRequest();
            }
            a.Files = files;
            foreach (var o in ops)
            {
                a.Ops.Remove(o.RequestId);
                if (o.UploadToken != null) store.Uploads.Remove(o.UploadToken);
            }
            var rec = new CommitRecord { Id = store.NextCommitId(), ClientId = s.ClientId, Basis = a.Basis, Timestamp = Store.Now() };
            a.Commits.Add(rec);
            return J(new { basis = rec.Basis, timestamp = (double)rec.Timestamp });
        });
        api.MapPost("commit/{id}/recovery", (HttpContext c, string id) =>
        {
            var rec = S(c).Account.Commits.Find(r => r.Id.ToString() == id);
            return rec == null ? Results.NotFound() : J(new { basis = rec.Basis, timestamp = (double)rec.Timestamp });
        });

        // --- SecureVault keys
        api.MapPost("encryption", async (HttpContext c) =>
        {
            var b = await Body<VaultBody>(c);
            var a = S(c).Account;
            if (a.EncMk != null) return Results.StatusCode(412);
            if (string.IsNullOrEmpty(b.Enc_mk) || string.IsNullOrEmpty(b.Enc_keychain)) return Results.BadRequest();
            (a.EncMk, a.EncKeychain, a.SetOn) = (b.Enc_mk, b.Enc_keychain, Store.Now());
            return J(new { enc_mk = a.EncMk, enc_keychain = a.EncKeychain });
        });
        api.MapGet("encryption/enc_mk", (HttpContext c) =>
            S(c).Account is var a && a.EncMk != null ? J(new { enc_mk = a.EncMk, set_on = a.SetOn }) : Results.NotFound());
        api.MapGet("encryption/enc_keychain", (HttpContext c) =>
            S(c).Account is var a && a.EncKeychain != null ? J(new { enc_keychain = a.EncKeychain }) : Results.NotFound());
        api.MapPut("encryption/enc_mk", async (HttpContext c) =>
        {
            var b = await Body<VaultBody>(c);
            var a = S(c).Account;
            if (a.EncMk == null) return Results.NotFound();
            if (string.IsNullOrEmpty(b.Enc_mk)) return Results.BadRequest();
            (a.EncMk, a.SetOn) = (b.Enc_mk, Store.Now());
            return Results.Ok();
        });
        api.MapDelete("encryption", (HttpContext c) =>
        {
            var a = S(c).Account;
            a.EncMk = a.EncKeychain = null;
            return Results.Ok();
        });
        api.MapPost("encryption/keys", async (HttpContext c) =>
        {
            var b = await Body<KeysBody>(c);
            var a = S(c).Account;
            var map = new Dictionary<string, string[]>();
            foreach (var k in b.Object_key ?? [])
                if (k != null && a.Files.TryGetValue(k, out var f) && f.Iv != null && f.Dek != null) map[k] = [f.Iv, f.Dek];
            return J(new { IVs_DEKs = map });
        });

        // --- public shares
        api.MapPost("shares", async (HttpContext c) =>
        {
            var b = await Body<ShareBody>(c);
            var a = S(c).Account;
            if (b.Pathname == null || !a.Files.TryGetValue(b.Pathname, out var f)) return Results.NotFound();
            var sh = new Share { Id = Store.Rand(12), Pathname = b.Pathname, SharedEncDek = b.Shared_enc_dek, Etag = f.Etag, CreatedOn = Store.Now() };
            sh.ExpiresOn = sh.CreatedOn + b.Duration;
            a.Shares[sh.Id] = sh;
            return J(new { id = sh.Id });
        });
        api.MapGet("shares", (HttpContext c) =>
        {
            var a = S(c).Account;
            return J(a.Shares.Values.OrderBy(s => s.CreatedOn).Select(s => new
            {
                id = s.Id, pathname = s.Pathname, expires_on = s.ExpiresOn, created_on = s.CreatedOn, download_count = s.DownloadCount,
                file_status = ShareStatus(a, s), expired = s.ExpiresOn < Store.Now()
            }));
        });
        api.MapGet("shares/{id}", (HttpContext c, string id) =>
        {
            var a = S(c).Account;
            if (!a.Shares.TryGetValue(id, out var s) || !a.Files.TryGetValue(s.Pathname, out var f)) return Results.NotFound();
            return J(new
            {
                download_url = Base(c) + "storage/share/" + s.Id, lmtime = f.LmTime, etag = f.Etag, file = Name(s.Pathname), size = f.Size,
                shared_enc_dek = s.SharedEncDek
            });
        });
        api.MapPut("shares/{id}", async (HttpContext c, string id) =>
        {
            var b = await Body<ShareBody>(c);
            var a = S(c).Account;
            if (!a.Shares.TryGetValue(id, out var s)) return Results.NotFound();
            s.SharedEncDek = b.Shared_enc_dek;
            s.ExpiresOn = Store.Now() + b.Duration;
            if (a.Files.TryGetValue(s.Pathname, out var f)) s.Etag = f.Etag; // renewed for the current content
            return Results.Ok();
        });
        api.MapDelete("shares/{id}", (HttpContext c, string id) => S(c).Account.Shares.Remove(id) ? Results.Ok() : Results.NotFound());
        api.MapDelete("shares/expired", (HttpContext c) => RemoveShares(S(c).Account, s => s.ExpiresOn < Store.Now()));
        api.MapDelete("shares/invalid", (HttpContext c) => RemoveShares(S(c).Account, s => ShareStatus(S(c).Account, s) != "OK"));
        api.MapPost("shares/{id}/mail", async (HttpContext c, string id) =>
        {
            var b = await Body<MailBody>(c);
            if (!S(c).Account.Shares.ContainsKey(id)) return Results.NotFound();
            if (b.Recipients == null || b.Recipients.Count == 0) return Results.BadRequest();
            Console.WriteLine($"MAIL to {string.Join(", ", b.Recipients)}: {b.Message} {Base(c)}app/#/public/{id}");
            return Results.Ok();
        });
        app.MapGet("storage/share/{id}", (string id) =>
        {
            var a = store.Accounts.Find(x => x.Shares.ContainsKey(id));
            var s = a?.Shares[id];
            FileEntry f = null;
            if (s == null || s.ExpiresOn < Store.Now() || !a.Files.TryGetValue(s.Pathname, out f)) return Results.NotFound();
            s.DownloadCount++;
            return Results.Bytes(f.Data, "application/octet-stream", Name(s.Pathname));
        });
        return app;
    }

    static IResult J(object o) => Results.Json(o, Json);
    static Session S(HttpContext c) => (Session)c.Items["s"];
    static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/";
    static string Name(string key) => key.TrimEnd('/').Split('/').Last();

    static async Task<T> Body<T>(HttpContext c)
    {
        var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
        return (string.IsNullOrWhiteSpace(text) ? default : JsonSerializer.Deserialize<T>(text, Json)) ?? JsonSerializer.Deserialize<T>("{}", Json);
    }

    static Account FindAccount(Store store, string username) =>
        string.IsNullOrEmpty(username) ? null : store.Accounts.Find(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));

    static void StartSession(Store store, HttpContext c, Account acc, int clientId)
    {
        var id = Store.Rand(24);
        store.Sessions[id] = new Session(acc, clientId);
        c.Response.Headers.Append("Set-Cookie", $"{Cookie}={id}; Path=/");
    }

    static bool Connected(Store store, int clientId) => store.Sessions.Values.Any(s => s.ClientId == clientId);

    /// <summary>RSA PKCS#1 v1.5 SHA-256 signature (base64) over the UTF-8 challenge, checked with the linked PEM key.</summary>
    static bool Verify(string pem, string challenge, string signature)
    {
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(pem);
            return rsa.VerifyData(Encoding.UTF8.GetBytes(challenge), Convert.FromBase64String(signature ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (Exception e) when (e is FormatException or ArgumentException or CryptographicException) { return false; }
    }

    /// <summary>The client that made the last commit, or the account's "web" pseudo client.</summary>
    static object ClientInfo(Account a, int clientId) => a.Clients.Find(x => x.Id == clientId) is { } d
        ? new { id = d.Id, hostname = d.Hostname, platform = d.Platform, status = d.Linked ? "LINKED" : "UNLINKED", commit_in_progress = false }
        : new { id = 0, hostname = "web", platform = "WEB", status = "LINKED", commit_in_progress = false };

    static object LastCommit(Account a)
    {
        var last = a.Commits.LastOrDefault();
        return new { basis = a.Basis, date = last?.Timestamp ?? a.Created, client = ClientInfo(a, last?.ClientId ?? 0) };
    }

    static IEnumerable<KeyValuePair<string, FileEntry>> Under(Account a, string path, int depth)
    {
        var prefix = (path ?? "/").TrimStart('/');
        if (prefix.Length > 0 && !prefix.EndsWith('/')) prefix += "/";
        return a.Files.Where(f => f.Key.StartsWith(prefix, StringComparison.Ordinal) && f.Key != prefix
            && (depth < 0 || f.Key[prefix.Length..].TrimEnd('/').Count(ch => ch == '/') < depth));
    }

    /// <summary>Proof for a declared operation: the key (and, for COPY, its source) with its current etag.</summary>
    static object ProofOf(Account a, DeclaredOp d)
    {
        string Hash(string k) => a.Files.TryGetValue(k, out var f) ? f.Etag : Store.Md5Hex(null);
        var keys = new Dictionary<string, string> { [d.Pathname] = d.Operation == "PUT" && d.ContentMd5 != null ? d.ContentMd5 : Hash(d.Pathname) };
        if (d.Operation == "COPY") keys[d.Paired] = Hash(d.Paired);
        return Proofs.Build(d.Operation, d.Pathname, a.Basis, keys);
    }

    static string ShareStatus(Account a, Share s) =>
        !a.Files.TryGetValue(s.Pathname, out var f) ? "DELETED"
        : f.Etag == s.Etag ? "OK"
        : s.SharedEncDek != null || f.Dek != null ? "ENCRYPTED_MODIFIED" : "MODIFIED";

    static IResult RemoveShares(Account a, Func<Share, bool> which)
    {
        foreach (var id in a.Shares.Values.Where(which).Select(s => s.Id).ToList()) a.Shares.Remove(id);
        return Results.Ok();
    }
}
