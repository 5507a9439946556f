using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using SecureDrive.Api.Classes;
using SecureDrive.Api.Classes.Basis;
using SecureDrive.Api.Classes.RequestCommit;
using SecureDrive.Api.Manager;
using SecureDrive.BL.Classes;
using SecureDrive.BL.Interfaces;
using SecureDrive.Model.Enum;
using SecureDrive.Model.Login;
using SecureDrive.Model.PublicShareEntity;
using SecureDrive.Model.Search;
using Xunit;

namespace SecureDrive.Tests
{
    /// <summary>The jobs of the BL against the service stand-in, called the way the pages call them.</summary>
    public class ServiceJobsTests
    {
        static byte[] Utf8(string s) => Encoding.UTF8.GetBytes(s);

        /// <summary>Queues work on the operation list, processes the queue as the background service does, and gives the file set.</summary>
        static string[] Run(Service s, Action<QueuedOperationList> queue)
        {
            queue(s.BL.OperationList);
            s.BL.OperationList.ProcessQueue();
            Assert.Empty(s.BL.OperationList.Errors);
            return s.Keys();
        }

        [Fact]
        public void LoginLinksTheDeviceAndItsSignedChallengeOpensTheSession()
        {
            using var s = new Service();
            var wrong = s.BL.Login(new LoginParams { Username = "mario", Password = "sbagliata" });
            Assert.Equal((false, HttpStatusCode.Unauthorized), (wrong.Result.Value, wrong.ResponseHttpStatusCode));
            Assert.False(s.BL.IsLogged);

            int id = s.LoginAndLink();
            Assert.True(s.BL.IsLogged);
            Assert.Contains(s.BL.GetClientList(false).Data.ClientList, c => c.id == id && c.connected);

            var otherKey = s.Crypto.GenerateRSAPair()[1];
            Assert.Equal(HttpStatusCode.Unauthorized, s.Challenge(id, otherKey).ResponseHttpStatusCode);
        }

        [Fact]
        public void FileListGivesEachLevelAndDownloadTheStoredBytes()
        {
            using var s = new Service();
            s.LoginAndLink();
            var files = s.BL.Files;
            Assert.Equal(new[] { "Documenti/", "benvenuto.txt" }, files.FilterFile("").Select(f => f.key));
            Assert.Equal(new[] { "Documenti/nota.txt" }, files.FilterFile("Documenti/").Select(f => f.key));

            Assert.Equal(Utf8("ciao"), s.BL.DownloadFile("benvenuto.txt").Data);
            var missing = s.BL.DownloadFile("assente.txt");
            Assert.Equal((false, HttpStatusCode.NotFound), (missing.Result.Value, missing.ResponseHttpStatusCode));
        }

        [Fact]
        public void QueuedUploadRenameMoveAndDeleteChangeTheFileSetOnCommit()
        {
            using var s = new Service();
            s.LoginAndLink();
            string Etag(string key) => s.BL.CurrentFiles.GetFile(key).etag;

            Assert.Equal(new[] { "Archivio/", "Documenti/", "Documenti/foto.jpg", "Documenti/nota.txt", "benvenuto.txt" },
                Run(s, ops => { ops.UploadFile("Documenti/foto.jpg", Utf8("jpeg")); ops.CreateFolder("Archivio/"); }));
            Assert.Equal(Utf8("jpeg"), s.BL.DownloadFile("Documenti/foto.jpg").Data);

            Run(s, ops => ops.RenameElement("benvenuto.txt", "saluti.txt", Etag("benvenuto.txt")));
            Assert.Equal(new[] { "Archivio/", "Archivio/saluti.txt", "Documenti/", "Documenti/foto.jpg", "Documenti/nota.txt" },
                Run(s, ops => ops.MoveElement("saluti.txt", "Archivio/saluti.txt", Etag("saluti.txt"))));
            Assert.Equal(Utf8("ciao"), s.BL.DownloadFile("Archivio/saluti.txt").Data);

            // A folder is renamed (RecursiveMove) and deleted (RecursiveDelete) with all it holds.
            Assert.Equal(new[] { "Archivio/", "Archivio/saluti.txt", "Carte/", "Carte/foto.jpg", "Carte/nota.txt" },
                Run(s, ops => ops.RenameElement("Documenti/", "Carte/", Etag("Documenti/"))));
            Assert.Equal(new[] { "Carte/", "Carte/foto.jpg", "Carte/nota.txt" }, Run(s, ops => ops.DeleteElement("Archivio/")));
            Assert.Equal(new[] { "Carte/", "Carte/nota.txt" }, Run(s, ops => ops.DeleteElement("Carte/foto.jpg")));
        }

        [Fact]
        public void VaultKeysAreSetUpOnceAndTheMasterKeyOpensOnlyWithItsPassphrase()
        {
            using var s = new Service();
            s.LoginAndLink();
            Assert.Equal(HttpStatusCode.NotFound, s.BL.GetENC_MK().ResponseHttpStatusCode);
            Assert.False(s.BL.EncryptionSetupTest().Result);
            Assert.True(s.BL.EncryptionSetup("mario", "frase segreta").Result);
            Assert.Equal(HttpStatusCode.PreconditionFailed, s.BL.EncryptionSetup("mario", "altra frase").ResponseHttpStatusCode);
            Assert.True(s.BL.EncryptionSetupTest().Result);
            var mk = s.BL.MK;

            s.BL.MK = null;
            Assert.False(s.BL.GetMK("mario", "frase sbagliata").Result);
            Assert.True(s.BL.GetMK("mario", "frase segreta").Result);
            Assert.Equal(mk, s.BL.MK);

            Assert.True(s.BL.ChangePassPhrase("mario", "frase segreta", "nuova frase").Result);
            Assert.False(s.BL.GetMK("mario", "frase segreta").Result);
            Assert.True(s.BL.GetMK("mario", "nuova frase").Result);
            Assert.Equal(mk, s.BL.MK);
        }

        [Fact]
        public void VaultFileIsStoredEncryptedAndDownloadedPlain()
        {
            using var s = new Service();
            s.LoginAndLink();
            Assert.True(s.BL.EncryptionSetup("mario", "frase segreta").Result);
            s.BL.EZPersonal = null; // as after a restart: the keychain is read again with MK

            var plain = Utf8("contenuto riservato");
            Assert.Contains("SecureVault/segreto.txt", Run(s, ops => ops.UploadFile("SecureVault/segreto.txt", plain)));
            var stored = s.BL.GetDownloadToken("SecureVault/segreto.txt").Data.file;
            Assert.NotEqual(plain, stored);
            Assert.Equal(plain, s.BL.DownloadFile("SecureVault/segreto.txt").Data);

            // A share with a password carries the file key wrapped under that password.
            var share = s.BL.CreateAndShareFile(new CreatePublicShareParams { pathname = "SecureVault/segreto.txt", sharing_password = "pw", duration = 600 },
                new ShareMailParams { recipients = new List<string>() });
            var passKey = s.Crypto.Pbkdf2("pw", Convert.ToBase64String(s.Crypto.HashBytes(Utf8("pw"))));
            Assert.Equal(plain, s.Crypto.Decrypt(stored, s.Crypto.Decrypt(Convert.FromBase64String(share.Data.shared_enc_dek), passKey)));
        }

        [Fact]
        public void ShareIsCreatedAndMailedThenRenewedListedAndDeleted()
        {
            using var s = new Service();
            s.LoginAndLink();
            var log = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(log);
            IBLResult<ShareAndSendResult> shared;
            try
            {
                shared = s.BL.CreateAndShareFile(new CreatePublicShareParams { pathname = "benvenuto.txt", duration = 3600 },
                    new ShareMailParams { recipients = new List<string> { "anna@example.com" }, message = "Ecco il file" });
            }
            finally { Console.SetOut(stdout); }
            Assert.True(shared.Result);
            Assert.True(shared.Data.isInviata);
            string id = shared.Data.shareid;
            Assert.Contains("MAIL to anna@example.com: Ecco il file " + s.Url + "app/#/public/" + id, log.ToString());

            var listed = Assert.Single(s.BL.GetListPublicShares().Data);
            Assert.Equal((id, "benvenuto.txt", "OK", false), (listed.id, listed.pathname, listed.file_status, listed.expired));
            Assert.True(s.BL.UpdatePublicShare(id, new UpdatePublicShareParams { pathname = "benvenuto.txt", duration = 7200 }).Result);
            Assert.InRange(s.BL.GetPublicShareFile(id).Data.expires_on - listed.expires_on, 3599, 3700);

            Assert.True(s.BL.DeletePublicShare(id).Result);
            Assert.Empty(s.BL.GetListPublicShares().Data);
        }

        [Fact]
        public void SearchFindsByNameAndAccountTellsUsage()
        {
            using var s = new Service();
            s.LoginAndLink();
            var found = s.BL.Search(new SearchParams { query = "NOTA", order_by = SearchSortOrderEnum.NAME });
            Assert.Equal(new[] { "Documenti/nota.txt" }, found.Data.fileList.Select(f => f.key));

            var account = s.BL.GetAccountInformation().Data;
            Assert.Equal(("mario@example.com", 8d, 1000000d, false), (account.email, account.used_space, account.max_quota, account.using_encryption));
        }

        [Fact]
        public void UnlinkedDeviceLeavesTheListAndItsChallengeGives412()
        {
            using var s = new Service();
            int first = s.LoginAndLink(out string firstKey);
            int second = s.LoginAndLink();
            Assert.Equal(new[] { first, second }, s.BL.GetClientList(false).Data.ClientList.Select(c => c.id));

            Assert.True(s.BL.UnlinkClient(first).Result);
            Assert.Equal(new[] { second }, s.BL.GetClientList(false).Data.ClientList.Select(c => c.id));
            Assert.Equal(new[] { first, second }, s.BL.GetClientList(true).Data.ClientList.Select(c => c.id));
            Assert.Equal(HttpStatusCode.PreconditionFailed, s.Challenge(first, firstKey).ResponseHttpStatusCode);
        }

        [Fact]
        public void LinkPastTheMaximumOfDevicesGives412()
        {
            using var s = new Service();
            s.LoginAndLink();
            var login = new LoginParams { Hostname = "altro", Platform = "ANDROID", PublicKey = s.Crypto.ExportPEM(s.Crypto.GenerateRSAPair()[0]) };
            for (int i = 2; i <= 5; i++) Assert.True(s.BL.Link(login).Result);
            var refused = s.BL.Link(login);
            Assert.Equal((false, HttpStatusCode.PreconditionFailed), (refused.Result.Value, refused.ResponseHttpStatusCode));
        }

        [Fact]
        public void CommitFromAStaleBasisIsRejectedAndTheRetryAfterTheRefreshSucceeds()
        {
            using var s = new Service();
            s.LoginAndLink();
            Assert.Contains("benvenuto.txt", s.Keys());

            // Another client deletes a file: the basis the app holds is now stale.
            var other = new ApiManager(new RestClient()) { BaseUrl = s.Url };
            Assert.True(other.Login(new Api.Classes.Input.LoginParams { Username = "mario", Password = "password1" }).Result);
            string basis = ((BasisResponse)other.GetLastBasis().ResponseData).basis;
            Assert.True(other.GetOperationRequest(1, new DeclareOperationRequestParams { operation = "DELETE", pathname = "benvenuto.txt" }).Result);
            Assert.True(other.GetRequestCommit(new RequestCommitParams { achieved_operations = new List<int> { 1 }, from_basis = basis }).Result);

            s.BL.OperationList.UploadFile("nuovo.txt", Utf8("nuovo"));
            s.BL.OperationList.ProcessQueue();
            Assert.Equal("L'operazione di inserimento di nuovo.txt è fallita.", Assert.Single(s.BL.OperationList.Errors));
            Assert.Equal(new[] { "Documenti/", "Documenti/nota.txt" }, s.Keys());

            Assert.Contains("nuovo.txt", Run(s, ops => ops.UploadFile("nuovo.txt", Utf8("nuovo"))));
        }
    }
}
