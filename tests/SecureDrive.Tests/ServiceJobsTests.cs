using System;
using System.Collections.Generic;
using System.Text;
using SecureDrive.Api.Classes;
using SecureDrive.Api.Classes.Basis;
using SecureDrive.Api.Classes.RequestCommit;
using SecureDrive.Api.Manager;
using SecureDrive.BL.Classes;
using Xunit;

namespace SecureDrive.Tests
{
    /// <summary>The BL's rules that no device test reaches, against the service stand-in, called the way the pages call them.</summary>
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
        public void CommitFromAStaleBasisIsRejectedAndTheRetryAfterTheRefreshSucceeds()
        {
            using var s = new Service();
            s.LoginAndLink();
            Assert.Contains("Documenti/benvenuto.txt", s.Keys());

            // Another client deletes a file: the basis the app holds is now stale.
            var other = new ApiManager(new RestClient()) { BaseUrl = s.Url };
            Assert.True(other.Login(new Api.Classes.Input.LoginParams { Username = "mario", Password = "password1" }).Result);
            // The basis is read before the delete, so the commit below starts from the current
            // basis and is accepted, while the app's own basis falls behind.
            string basis = ((BasisResponse)other.GetLastBasis().ResponseData).basis;
            Assert.True(other.GetOperationRequest(1, new DeclareOperationRequestParams { operation = "DELETE", pathname = "Documenti/benvenuto.txt" }).Result);
            // Operation 1 is declared as a delete and committed as achieved, which moves the
            // service past the basis the app holds.
            Assert.True(other.GetRequestCommit(new RequestCommitParams { achieved_operations = new List<int> { 1 }, from_basis = basis }).Result);

            s.BL.OperationList.UploadFile("nuovo.txt", Utf8("nuovo"));
            s.BL.OperationList.ProcessQueue();
            // The upload starts from the stale basis, so it is rejected with a single logged
            // message.
            Assert.Equal("L'operazione di inserimento di nuovo.txt è fallita.", Assert.Single(s.BL.OperationList.Errors));
            // The app's keys already lack benvenuto.txt and do not include nuovo.txt, so the list
            // was refreshed from the service after the failure.
            Assert.Equal(new[] { "Documenti/", "Documenti/nota.txt", "SecureVault/" }, s.Keys());

            // The same upload, retried after the refresh, succeeds and passes Run's empty-errors
            // check.
            Assert.Contains("nuovo.txt", Run(s, ops => ops.UploadFile("nuovo.txt", Utf8("nuovo"))));
        }

        [Fact]
        public void RenamingAFolderWithRegexCharactersInItsNamesKeepsItsFiles()
        {
            using var s = new Service();
            s.LoginAndLink();
            Run(s, ops => { ops.CreateFolder("Documenti/Foto (2020)/"); ops.UploadFile("Documenti/Foto (2020)/dentro.txt", Utf8("ciao")); });
            // The parentheses in the old name and $0 in the new one are special in regex patterns
            // and replacements; the child file must still move under the new name taken literally.
            var keys = Run(s, ops => ops.RenameElement("Documenti/Foto (2020)/", "Documenti/Foto $0/", ""));
            Assert.Contains("Documenti/Foto $0/dentro.txt", keys);
            Assert.DoesNotContain("Documenti/Foto (2020)/dentro.txt", keys);
        }

        [Fact]
        public void QueuedDownloadLeavesTheQueueAndAFailedOneIsLogged()
        {
            using var s = new Service();
            s.LoginAndLink();
            Assert.True(s.BL.EncryptionSetup("mario", "codice1234").Result); // the queue takes downloads only with the vault keys
            Run(s, ops => ops.DownloadFile("Documenti/nota.txt", "nota.txt"));
            // A finished download must leave no entry in the locked-file list.
            Assert.Empty(s.BL.OperationList.GetLockedFileList());

            s.BL.OperationList.DownloadFile("Documenti/manca.txt", "manca.txt");
            s.BL.OperationList.ProcessQueue();
            // Downloading a missing key fails with one logged message and still leaves nothing
            // locked.
            Assert.Equal("L'operazione di download di Documenti/manca.txt è fallita.", Assert.Single(s.BL.OperationList.Errors));
            Assert.Empty(s.BL.OperationList.GetLockedFileList());
        }

        [Fact]
        public void LoginAndListFailsOnWrongCredentials()
        {
            using var s = new Service();
            Assert.False(s.BL.LoginAndList(new Model.Login.LoginParams { Username = "mario", Password = "sbagliata" }).Result);
            // A failed attempt with a wrong password does not stop the next, correct attempt on
            // the same BL from succeeding.
            Assert.True(s.BL.LoginAndList(new Model.Login.LoginParams { Username = "mario", Password = "password1" }).Result);
        }

        [Fact]
        public async System.Threading.Tasks.Task APostWithoutPostDataIsSentWithAnEmptyBody()
        {
            using var s = new Service();
            // No post data is set; an OK status shows that the request was sent and accepted.
            var response = await new RestClient().Execute(new RestRequest { Url = s.Url + "api/auth/logout", Method = Method.POST });
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        }
    }
}
