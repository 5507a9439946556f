using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using SecureDrive.Api.Interfaces;
using SecureDrive.Api.Manager;
using SecureDrive.BL.Interfaces;
using SecureDrive.BL.Manager;
using SecureDrive.Model.Challenge;
using SecureDrive.Model.Login;
using Unity;
using Xunit;

// BLManager.Instance is one static singleton: the tests that build it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecureDrive.Tests
{
    /// <summary>
    /// The service stand-in on a free loopback port, with its own accounts file, and the BLManager
    /// built as UnityContainerHelper builds it, pointed at the stand-in through SECUREDRIVE_URL.
    /// </summary>
    public sealed class Service : IDisposable
    {
        public const string Accounts = @"[{ ""username"": ""mario"", ""password"": ""password1"", ""email"": ""mario@example.com"", ""quota"": 1000000,
            ""files"": { ""Documenti/"": """", ""Documenti/benvenuto.txt"": ""ciao"", ""Documenti/nota.txt"": ""nota"" } }]";

        readonly WebApplication app;
        readonly string dir = Directory.CreateTempSubdirectory("sdtest").FullName;
        public readonly string Url;
        public readonly BLManager BL;
        public readonly Crypto Crypto = new Crypto();

        public Service(string accounts = Accounts)
        {
            File.WriteAllText(Path.Combine(dir, "accounts.json"), accounts);
            app = SecureDriveServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--accounts", Path.Combine(dir, "accounts.json"), "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().Wait();
            Url = app.Urls.First() + "/";
            Environment.SetEnvironmentVariable("SECUREDRIVE_URL", Url);

            var container = new UnityContainer();
            container.RegisterType<ISaveFile, TestSaveFile>();
            container.RegisterType<ICrypto, Crypto>();
            container.RegisterType<IRestClient, RestClient>();
            container.RegisterType<IApiManager, ApiManager>();
            container.RegisterType<IBLManager, BLManager>();
            container.Resolve<IBLManager>();
            BL = BLManager.Instance;
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
            app.DisposeAsync().AsTask().Wait();
            Environment.SetEnvironmentVariable("SECUREDRIVE_URL", null);
            Directory.Delete(dir, true);
        }

        /// <summary>The file set as the app sees it, keys in order.</summary>
        public string[] Keys() => BL.Files.files_list.Select(f => f.key).OrderBy(k => k, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// LoginPage's first login on a device: credentials, RSA pair, link with the PEM public key,
        /// logout, then the session opened by the signed challenge. Returns the client id.
        /// </summary>
        public int LoginAndLink(out string privateKey)
        {
            var login = new LoginParams { Username = "mario", Password = "password1" };
            Assert.True(BL.Login(login).Result);
            var keys = Crypto.GenerateRSAPair();
            privateKey = keys[1];
            login.Hostname = "telefono";
            login.Platform = "ANDROID";
            login.PublicKey = Crypto.ExportPEM(keys[0]);
            var link = BL.Link(login);
            Assert.True(link.Result);
            Assert.True(BL.Logout().Result);
            Assert.False(BL.IsLogged);
            Assert.True(Challenge(link.Data.Client_Id, privateKey).Result);
            return link.Data.Client_Id;
        }

        public int LoginAndLink() => LoginAndLink(out _);

        public IBLResult Challenge(int clientId, string privateKey)
        {
            var challenge = BL.ClientLoginChallengeRequest(new ChallengeLoginRequestParam { Username = "mario", ClientID = clientId });
            if (challenge.Result != true) return challenge;
            return BL.ClientLoginChallengeResponse(new ChallengeLoginResponseParam
            {
                ClientID = clientId,
                Challege_Response = Crypto.SignChallenge(privateKey, challenge.Data.challenge_response)
            });
        }
    }

    /// <summary>ISaveFile for the container: writes into a temp folder.</summary>
    public class TestSaveFile : ISaveFile
    {
        public bool SaveFile(byte[] filebyte, string filename)
        {
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), Path.GetFileName(filename)), filebyte);
            return true;
        }

        public bool SaveDownloadedFile(string filename, byte[] filebyte) => SaveFile(filebyte, filename);
        public bool SaveDownloadedFile(string filename, byte[] filebyte, bool toPhotoBook) => SaveFile(filebyte, filename);
        public bool ApriCon(string filename) => true;
    }
}
