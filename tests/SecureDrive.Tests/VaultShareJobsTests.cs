using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SecureDrive.Model.PublicShareEntity;
using Xunit;

namespace SecureDrive.Tests
{
    /// <summary>The SecureVault and share-link jobs on the phone, against the service stand-in.</summary>
    public class VaultShareJobsTests
    {
        static readonly string[] Login = { "type Username mario", "type Password password1", "tap ACCEDI" };
        /// <summary>
        /// Prepends the login form steps, so every script starts from a signed-in main screen.
        /// </summary>
        static string[] Steps(params string[] steps) => Login.Concat(steps).ToArray();

        /// <summary>The screen after the last occurrence of a command.</summary>
        static string After(string screens, string command) => screens.Substring(screens.LastIndexOf("> " + command + "\n"));

        /// <summary>Another client (the web app) sets up the vault with code and puts a file in it.</summary>
        static void VaultByAnotherClient(Service s, string code, string key = null, byte[] content = null)
        {
            // The BL must be linked and logged in before EncryptionSetup; when no key is given the
            // vault is left empty.
            s.LoginAndLink();
            Assert.True(s.BL.EncryptionSetup("mario", code).Result);
            if (key == null) return;
            // The upload goes through the operation queue and must finish with no errors.
            s.BL.OperationList.UploadFile(key, content);
            s.BL.OperationList.ProcessQueue();
            Assert.Empty(s.BL.OperationList.Errors);
        }

        /// <summary>
        /// Opens a vault that is already set up by typing the code into its single field.
        /// </summary>
        static string[] OpenVault(string code) => new[] { "tap SecureVault", "type field " + code, "tap CONFERMA" };

        [Fact]
        public void FirstOpenOfTheVaultSetsTheCodeTwiceAndOpensIt()
        {
            using var s = new Service();
            // Walks the first-time flow: confirm with nothing typed, then a code under 8
            // characters, then a mismatched repeat (each error dismissed with OK), and finally the
            // correct repeat, which leaves the first code in place.
            var screens = Phone.Run(s.Url, Steps("tap SecureVault", "tap CONFERMA", "tap OK", "type field corto", "tap CONFERMA", "tap OK",
                "type field codice1234", "tap CONFERMA", "type field codice9999", "tap CONFERMA", "tap OK", "type field codice1234", "tap CONFERMA"));
            Assert.DoesNotContain("!! ", screens);
            Assert.Contains("Inserire codice di cifratura prima di procedere", screens);
            Assert.Contains("Inserire minimo 8 caratteri", screens);
            Assert.Contains("Errore nella conferma del codice di cifratura", screens);
            // The last CONFERMA opens the vault folder, shown with a back icon and empty.
            var opened = After(screens, "tap CONFERMA");
            Assert.Contains("> SecureVault [ivFileIcon=ic_back]", opened);
            Assert.Contains("La cartella è vuota", opened);

            s.LoginAndLink();
            // From the test BL, the code chosen on the phone unlocks the master key, which shows
            // that the phone stored its vault keys on the service.
            Assert.True(s.BL.GetMK("mario", "codice1234").Result);
        }

        /// <summary>Keys set by another client while the phone asks the new code: the 412 leads to RequestPassphrase.</summary>
        [Fact]
        public void CodeSetMeanwhileByAnotherClientIsAskedInstead()
        {
            using var s = new Service();
            // Linking first lets the meanwhile action call EncryptionSetup as soon as the phone
            // reaches SetPassphrase.
            s.LoginAndLink();
            // The phone asks for a new code; meanwhile the other client sets the vault up.
            var screens = Phone.Run(s.Url, Steps("tap SecureVault"), "-- SetPassphrase", () => Assert.True(s.BL.EncryptionSetup("mario", "altro12345").Result),
                "type field codice1234", "tap CONFERMA", "type field codice1234", "tap CONFERMA", "tap OK", "type field altro12345", "tap CONFERMA");
            // The phone's own setup is refused because keys now exist; after OK it asks for the
            // existing code instead, and that code opens the vault.
            Assert.Contains("Codice di cifratura già configurato da un altro client", screens);
            Assert.Contains("-- RequestPassphrase", After(screens, "tap OK"));
            Assert.Contains("> SecureVault [ivFileIcon=ic_back]", After(screens, "tap CONFERMA"));
        }

        [Fact]
        public void VaultFileUploadedIsStoredEncryptedAndComesBackAsTheOriginal()
        {
            using var s = new Service();
            // The vault is set up with no files, and the phone storage is created here and reused
            // with fresh set to false, so the sdcard can be filled before the app starts.
            VaultByAnotherClient(s, "codice1234");
            var data = Directory.CreateTempSubdirectory("sdphone").FullName;
            try
            {
                // Written as foto.png on the phone's sdcard; the test only checks that these exact
                // bytes come back.
                var photo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
                Directory.CreateDirectory(Path.Combine(data, "sdcard"));
                File.WriteAllBytes(Path.Combine(data, "sdcard", "foto.png"), photo);
                // Later opens ask the code: a wrong one first.
                var screens = Phone.Run(s.Url, data, false, Steps(OpenVault("sbagliato1").Concat(new[] { "tap OK", "type field codice1234", "tap CONFERMA",
                    "tap Carica file", "tap foto.png", "tap foto.png", "tap Scarica e mostra Anteprima", "tap Apri", "back", "tap Chiudi",
                    "tap foto.png ivFileIcon", "menu Invia file" }).ToArray()));
                Assert.DoesNotContain("!! ", screens);
                // The wrong code is rejected first, and the right code then opens the vault for
                // the upload, preview and send.
                Assert.Contains("codice di cifratura errata: riprovare", screens);
                // The preview shows the decrypted copy in the app's private files, and sending
                // attaches the copy saved under Download/SecureVault.
                Assert.Contains("<img=" + Path.Combine(data, "data", "com.securedrive.droid", "files", "SecureVault", "foto.png") + ">", screens);
                Assert.Contains("android.intent.extra.STREAM=[file://" + Path.Combine(data, "sdcard", "Download", "SecureVault", "foto.png") + "]", screens);

                // The copy stored on the service differs from the original, so the upload was
                // encrypted; the three local copies below must match it byte for byte.
                Assert.NotEqual(photo, s.BL.GetDownloadToken("SecureVault/foto.png").Data.file);
                Assert.Equal(photo, File.ReadAllBytes(Path.Combine(data, "data", "com.securedrive.droid", "files", "SecureVault", "foto.png")));
                Assert.Equal(photo, File.ReadAllBytes(Path.Combine(data, "sdcard", "Download", "foto.png")));
                Assert.Equal(photo, File.ReadAllBytes(Path.Combine(data, "sdcard", "Download", "SecureVault", "foto.png")));
            }
            finally { Directory.Delete(data, true); }
        }

        [Fact]
        public void VaultSettingsChangeTheCodeAndTheFilesStillDecrypt()
        {
            using var s = new Service();
            var plain = Encoding.UTF8.GetBytes("contenuto riservato");
            VaultByAnotherClient(s, "codice1234", "SecureVault/segreto.txt", plain);
            // Opens the file, returns through the SecureVault header, then changes the code twice:
            // first with a mismatched repeat, dismissed with OK, then with the matching one.
            var screens = Phone.Run(s.Url, Steps(OpenVault("codice1234").Concat(new[] { "tap segreto.txt", "tap SecureVault", "tap Modifica Password",
                "type Password attuale codice1234", "type Nuova password nuovo5678", "type Ripeti nuova password nuovo5679", "tap SALVA", "tap OK",
                "type Ripeti nuova password nuovo5678", "tap SALVA" }).ToArray()));
            Assert.DoesNotContain("!! ", screens);
            Assert.Contains("Le due password non corrispondono", screens);
            // After the successful save the vault page is shown again.
            Assert.Contains("-- TopSecretPage", After(screens, "tap SALVA"));

            // Clearing the cached master key makes GetMK fetch it again: the old code now fails
            // and the new one succeeds.
            s.BL.MK = null;
            Assert.False(s.BL.GetMK("mario", "codice1234").Result);
            Assert.True(s.BL.GetMK("mario", "nuovo5678").Result);
            s.BL.EZPersonal = null;
            // With EZPersonal cleared as well, the download under the new code must still give the
            // original bytes.
            Assert.Equal(plain, s.BL.DownloadFile("SecureVault/segreto.txt").Data);
        }

        [Fact]
        public void VaultFileIsSharedWithPasswordAndMailedAfterTheChecks()
        {
            using var s = new Service();
            var plain = Encoding.UTF8.GetBytes("contenuto riservato");
            VaultByAnotherClient(s, "codice1234", "SecureVault/segreto.txt", plain);
            // The date is written in the same dd/MM/yyyy form the share screens type and show.
            var tomorrow = DateTime.Today.AddDays(1).ToString("dd/MM/yyyy");
            var log = new StringWriter();
            var stdout = Console.Out;
            // Console output goes into log during the run because the in-process service writes
            // the mail it sends to the console; finally restores stdout even if the run throws.
            Console.SetOut(log);
            string screens;
            try
            {
                // Each tap on Abilita condivisione fails one check in turn: no password, a 00:00
                // time that gives less than a minute, no email, and an invalid email. The fifth
                // attempt, with two valid addresses, succeeds.
                screens = Phone.Run(s.Url, Steps(OpenVault("codice1234").Concat(new[] { "tap segreto.txt ivFlip", "menu Condividi",
                    "tap Abilita condivisione", "tap OK", "type Configura la password di accesso chiave99",
                    "type time 00:00", "tap Abilita condivisione", "tap OK", "type date " + tomorrow, "type time 12:00",
                    "type field Ecco il file", "tap Abilita condivisione", "tap OK",
                    "type Email anna@example", "tap Abilita condivisione", "tap OK",
                    "type Email anna@example.com,luca@example.com", "tap Abilita condivisione" }).ToArray()));
            }
            finally { Console.SetOut(stdout); }
            Assert.DoesNotContain("!! ", screens);
            foreach (var message in new[] { "Password non inserita", "La condivisione deve durare almeno 1 minuto", "Nessun indirizzo email inserito", "Indirizzo email inserito non valido" })
                Assert.Contains(message, screens);
            var shared = After(screens, "tap Abilita condivisione");
            Assert.Contains("-- SharingPageUpdate", shared);
            // The pattern accepts an hour of 11 or 12 with any minutes on the chosen date.
            Assert.Matches("Il file è condiviso fino alle ore 1[12]:[0-5][0-9] del " + tomorrow, shared);

            var share = Assert.Single(s.BL.GetListPublicShares().Data);
            Assert.Equal("SecureVault/segreto.txt", share.pathname);
            // Exactly one share exists, for the vault file, and the mail line lists both
            // recipients, then the message, then a public link built from the service URL and the
            // share id.
            Assert.Contains("MAIL to anna@example.com, luca@example.com: Ecco il file " + s.Url + "app/#/public/" + share.id, log.ToString());
            // The share carries the file key wrapped under its password.
            var passKey = s.Crypto.Pbkdf2("chiave99", Convert.ToBase64String(s.Crypto.HashBytes(Encoding.UTF8.GetBytes("chiave99"))));
            // The password key comes from Pbkdf2 over the password and the Base64 of its
            // HashBytes. It unwraps shared_enc_dek into the file key, which decrypts the stored
            // bytes back to the plain text.
            var dek = s.Crypto.Decrypt(Convert.FromBase64String(s.BL.GetPublicShareEntity(share.id).Data.shared_enc_dek), passKey);
            Assert.Equal(plain, s.Crypto.Decrypt(s.BL.GetDownloadToken("SecureVault/segreto.txt").Data.file, dek));
        }
        /// <summary>Another client shares: active, expired (a one-second share, the honest way to an old one) and of a file deleted since.</summary>
        [Fact]
        public void SharesViewShowsEachStateAndItsPagesAndMenuCopyRenewAndDelete()
        {
            using var s = new Service();
            s.LoginAndLink();
            // Adds two files of its own, so that one can get a short share and the other can be
            // deleted after being shared.
            foreach (var key in new[] { "Documenti/altro.txt", "Documenti/vecchio.txt" }) s.BL.OperationList.UploadFile(key, Encoding.UTF8.GetBytes(key));
            s.BL.OperationList.ProcessQueue();
            string Share(string key, long duration) => s.BL.CreateAndShareFile(new CreatePublicShareParams { pathname = key, duration = duration },
                new ShareMailParams { recipients = new List<string>() }).Data.shareid;
            // Four shares: two last an hour and two last one second, and the file of the last
            // hour-long share is then deleted.
            var active = Share("Documenti/benvenuto.txt", 3600);
            var expired = Share("Documenti/nota.txt", 1);
            Share("Documenti/altro.txt", 1);
            Share("Documenti/vecchio.txt", 3600);
            s.BL.OperationList.DeleteElement("Documenti/vecchio.txt");
            s.BL.OperationList.ProcessQueue();
            Assert.Empty(s.BL.OperationList.Errors);
            // Polls up to 50 times at 200 ms intervals (about 10 seconds) until at least two
            // shares report as expired.
            for (int i = 0; i < 50 && s.BL.GetListPublicShares().Data.Count(x => x.expired) < 2; i++) System.Threading.Thread.Sleep(200);
            var tomorrow = DateTime.Today.AddDays(1).ToString("dd/MM/yyyy");

            // The script opens details for the active share, goes back, updates its expiry, copies
            // its link and cancels it. It then renews nota.txt from its page and altro.txt from
            // its menu, deletes the share of the deleted file, and copies nota.txt's link.
            var screens = Phone.Run(s.Url, Steps("menu Condivisioni", "tap benvenuto.txt ivFlip", "menu Dettagli", "back", "tap benvenuto.txt", "type date " + tomorrow, "type time 12:00", "tap Aggiorna",
                "tap Copia link condivisione", "tap OK", "tap Annulla condivisione", "tap nota.txt", "tap Rinnova condivisione",
                "tap altro.txt ivFlip", "menu Rinnova condivisione", "tap vecchio.txt ivFlip", "menu Elimina condivisione",
                "tap nota.txt ivFlip", "menu Copia link condivisione", "tap OK"));
            Assert.DoesNotContain("!! ", screens);
            var view = After(screens, "menu Condivisioni");
            foreach (var state in new[] { "benvenuto.txt .*<ivFileIcon=valido>", "nota.txt .*<ivFileIcon=cond_scaduta>", "altro.txt .*<ivFileIcon=cond_scaduta>", "vecchio.txt .*<ivFileIcon=eliminato>" })
                Assert.Matches(state, view.Substring(0, view.IndexOf("> tap")));
            Assert.Contains("-- DetailPage \"benvenuto.txt\"", After(screens, "menu Dettagli"));
            Assert.StartsWith("> back\n== MainActivity: Condivisioni", After(screens, "back"));
            Assert.Matches("Il file è condiviso fino alle ore 1[12]:[0-5][0-9] del " + tomorrow, After(screens, "tap Aggiorna"));
            // The copied link is the BL's BaseURL, the public-share path and the share id.
            Assert.Contains("* Clipboard: " + s.BL.BaseURL + "app/#/public/" + active, After(screens, "tap Copia link condivisione"));
            Assert.Contains("Condivisione scaduta (o annullata)", After(screens, "tap nota.txt"));
            // An expired share's menu offers only renewal and deletion.
            Assert.Contains("popup menu: Rinnova condivisione | Elimina condivisione", After(screens, "tap altro.txt ivFlip"));
            Assert.Contains("* Clipboard: " + s.BL.BaseURL + "app/#/public/" + expired, After(screens, "menu Copia link condivisione"));
            var end = After(screens, "tap OK");
            Assert.DoesNotContain("benvenuto.txt", end);
            // After the last OK the list no longer shows the cancelled share or the share of the
            // deleted file.
            Assert.DoesNotContain("vecchio.txt", end);

            var shares = s.BL.GetListPublicShares().Data;
            Assert.Equal(new[] { "Documenti/altro.txt", "Documenti/nota.txt" }, shares.Select(x => x.pathname).OrderBy(k => k));
            // Only the two renewed shares remain, and neither is expired.
            Assert.All(shares, x => Assert.False(x.expired));
        }
    }
}
