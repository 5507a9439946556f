/*
 * Runs file and folder jobs on a scripted phone against a Service instance, and checks both the
 * screens and what the service holds. Each test method gets a new instance, and with it a fresh
 * Service and temporary folder, both released in Dispose. Phone runs the commands and fails on any
 * error marker, and After cuts out the screen of a command's last run. Keys and Text read the
 * resulting file set and file contents through the service's own BL client after the phone is
 * done. A few tests call Phone.Run directly so that another client acts partway through a run.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SecureDrive.Tests
{
    /// <summary>
    /// The file and folder jobs done on the phone as a person does them, against the service stand-in:
    /// what the screen shows at the end, and what the service holds.
    /// </summary>
    public sealed class FileJobsTests : IDisposable
    {
        /// <summary>
        /// Three commands joined by newlines and passed as one entry of the command list. The
        /// screen after tap ACCEDI is still looked up on its own.
        /// </summary>
        const string Login = "type Username mario\ntype Password password1\ntap ACCEDI";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test has its own service and folder.
        /// </summary>
        readonly Service service = new Service();
        readonly string dir = Directory.CreateTempSubdirectory("sdfiles").FullName;

        public void Dispose()
        {
            service.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>A file of the person's own, outside the phone.</summary>
        string Local(string name, string text)
        {
            // The file lives in the test's temporary folder, so Dispose removes it. Its path is
            // what push, share and answer commands hand to the phone.
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Runs the commands on a fresh phone; every command must reach something and nothing may throw.</summary>
        string Phone(params string[] commands)
        {
            // Both markers are checked over the whole output, so a fault at any step fails the
            // test, not only one at the end.
            var output = SecureDrive.Tests.Phone.Run(service.Url, commands);
            Assert.DoesNotContain("!! ", output);
            Assert.DoesNotContain("?? ", output);
            return output;
        }

        /// <summary>The screen printed after the last run of that command.</summary>
        static string After(string output, string command)
        {
            // The trailing newline keeps tap Salva from matching tap Salva #1, so the two name
            // different runs of a job.
            int start = output.LastIndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, command);
            // Skips the two characters of "> ", the command and its newline: for tap OK that is 2
            // + 6 + 1 = 9 characters.
            var rest = output.Substring(start + command.Length + 3);
            // The screen ends where the next command's block starts, or at the end of the output.
            int end = rest.IndexOf("\n\n> ", StringComparison.Ordinal);
            return end < 0 ? rest : rest.Substring(0, end);
        }

        /// <summary>The service's file set after the phone's work, read by a second client.</summary>
        string[] Keys()
        {
            // Logs the service's client in again on each call. The expected arrays below are
            // written in ordinal order, as Keys must list them.
            service.LoginAndLink();
            return service.Keys();
        }

        /// <summary>
        /// Needs the BL logged in. Each test calls it only after Keys, which has run LoginAndLink.
        /// </summary>
        string Text(string key) => Encoding.UTF8.GetString(service.BL.DownloadFile(key).Data);

        [Fact]
        public void BrowseOpensAFolderSearchesItByNameAndGoesBack()
        {
            // Cerca filters the open folder by name, and zzz matches nothing. Back from Documenti
            // returns to the root list.
            var o = Phone(Login, "tap Documenti", "type Cerca nota", "type Cerca zzz", "back");
            var root = After(o, "tap ACCEDI");
            Assert.Contains("- Ultima modifica: ", root);
            Assert.Contains("-- CARTELLE --\n> SecureVault | Modificato: ", root);
            Assert.Contains("> Documenti | Modificato: ", root);
            Assert.Contains("-- FILE --\n> benvenuto.txt | Modificato: ", After(o, "tap Documenti"));
            Assert.Contains("> nota.txt", After(o, "type Cerca nota"));
            var none = After(o, "type Cerca zzz");
            Assert.Contains("Nessun file trovato", none);
            Assert.DoesNotContain("> nota.txt", none);
            Assert.Contains("> Documenti | ", After(o, "back"));
        }

        [Fact]
        public void CaricaUploadsALocalFileIntoTheCurrentFolderAndAsksBeforeOverwriting()
        {
            var pdf = Local("relazione.pdf", "relazione v1");
            // The second pick of relazione.pdf finds the name taken and asks before overwriting.
            // NO keeps the first upload, whose text is checked below.
            var o = Phone("push " + pdf, Login, "tap Documenti",
                "tap Carica file", "tap Download", "tap relazione.pdf",
                "tap Carica file", "tap Download", "tap relazione.pdf #1", "tap NO");
            Assert.Contains("> relazione.pdf | Modificato: ", After(o, "tap relazione.pdf"));
            Assert.Contains("Il file è già esistente, vuoi sovrascriverlo?", After(o, "tap relazione.pdf #1"));
            Assert.Contains("Documenti/relazione.pdf", Keys());
            Assert.Equal("relazione v1", Text("Documenti/relazione.pdf"));
        }

        [Fact]
        public void FotoUploadsTheCameraPictureWithItsDatedName()
        {
            // The path given with answer is the camera's reply for the first Scatta foto. The bare
            // answer makes the second shot a cancellation, which must post no notification and
            // leave the first photo listed.
            var o = Phone(Login, "tap Documenti", "answer " + Local("scatto.jpg", "jpeg"), "tap Scatta foto", "answer", "tap Scatta foto #1");
            Assert.Contains("android.media.action.IMAGE_CAPTURE", o);
            var photo = Keys().Single(k => k.StartsWith("Documenti/MyPhoto_"));
            // The pattern checks only the groups of digits and their separators, not their values.
            Assert.Matches(@"^Documenti/MyPhoto_\d\d-\d\d-\d{4}_\d\d-\d\d\.jpg$", photo);
            var cancelled = After(o, "tap Scatta foto #1");
            Assert.DoesNotContain("* Notification", cancelled);
            // Substring(10) strips Documenti/, which is 10 characters, and leaves the row's name.
            Assert.Contains("> " + photo.Substring(10) + " | Modificato: ", cancelled);
            Assert.Equal("jpeg", Text(photo));
        }

        [Fact]
        public void SearchMatchesTheNameInAnyCaseAtAnyDepthOfTheRootFolderFoldersFirst()
        {
            var list = new SecureDrive.Model.FileList.FileListResult
            {
                files_list = new[] { "Documenti/", "Documenti/Nota.txt", "Documenti/Note/", "Documenti/Note/a.txt", "Altro/nota.txt", "nota.txt" }
                    .Select(k => new SecureDrive.Model.FileList.File { key = k, etag = "e" }).ToList()
            };
            // " NOT", with its leading space and capitals, still matches Nota.txt and the folder
            // Note/, and the folder comes first. Documenti/ itself, Note/a.txt, whose own name
            // does not match, and the entries outside Documenti drop out.
            Assert.Equal(new[] { "Documenti/Note/", "Documenti/Nota.txt" }, list.GetSearchedList(" NOT", "Documenti").Select(f => f.key));
        }

        [Fact]
        public void ShareFromAnotherAppUploadsOneOrSeveralFilesIntoThePickedFolder()
        {
            // The first share comes with a full login and is uploaded to Documenti. The second
            // brings two files, and after a login with only the password typed, the Carica folder
            // page offers Documenti for both.
            var o = Phone("back", "share " + Local("relazione.pdf", "pdf"), Login, "tap Documenti",
                "back", "share " + Local("foto.jpg", "jpeg") + " " + Local("schema.png", "png"), "type Password password1", "tap ACCEDI", "tap Documenti");
            Assert.Contains("-- FolderPage \"Carica\"\n> Documenti", After(o, "tap ACCEDI"));
            Assert.Equal(new[] { "Documenti/", "Documenti/benvenuto.txt", "Documenti/foto.jpg", "Documenti/nota.txt", "Documenti/relazione.pdf", "Documenti/schema.png", "SecureVault/" }, Keys());
            Assert.Equal("png", Text("Documenti/schema.png"));
        }

        /// <summary>A share that started the app is handled once: the PIN asked again later leads back to the files, with no new login.</summary>
        [Fact]
        public void ShareThatStartedTheAppIsNotHandledAgainAfterTheNextPin()
        {
            // The PIN 1234 steps. They appear three times below: to set, to confirm, and after
            // open.
            string[] pin = { "type 1 1", "type 2 2", "type 3 3", "type 4 4", "tap CONFERMA" };
            DateTime? PhoneLogin()
            {
                Assert.True(service.BL.Login(new SecureDrive.Model.Login.LoginParams { Username = "mario", Password = "password1" }).Result);
                // The phone's device is the listed client whose hostname is not telefono. Its
                // last_login shows whether the phone made a new login.
                return service.BL.GetClientList(false).Data.ClientList.Single(c => c.hostname != "telefono").last_login;
            }
            DateTime? before = null;
            // before is read while the app is in the background. open and the PIN must then bring
            // back the file page without handling the share again, so last_login stays the same.
            var o = SecureDrive.Tests.Phone.Run(service.Url, new[] { "back", "share " + Local("foto.jpg", "jpeg"), "type Username mario", "type Password password1",
                "toggle Ricordami", "tap ACCEDI" }.Concat(pin).Concat(pin).Append("home").ToArray(), "(home screen: SecureDrive is in the background", () => before = PhoneLogin(), pin.Prepend("open").ToArray());
            Assert.DoesNotContain("!! ", o);
            Assert.Contains("menu: Condivisioni | My SecureDrive | Impostazioni\n-- FilePage", After(o, "tap CONFERMA"));
            Assert.Equal(before, PhoneLogin());
        }

        [Fact]
        public void SpostaQuiOnTheSharePickerClosesItWithoutAnError()
        {
            // Sposta qui on the folder picker of a share must close it to the file page, with no
            // dialog.
            var o = Phone("back", "share " + Local("relazione.pdf", "pdf"), Login, "tap Sposta qui");
            var closed = After(o, "tap Sposta qui");
            Assert.DoesNotContain("dialog", closed);
            Assert.Contains("-- FilePage", closed);
        }

        [Fact]
        public void NewFolderIsCreatedAndAnExistingNameIsRefused()
        {
            // The first Salva has no name typed, and only the second creates Lavoro. The third,
            // Salva #1, repeats that name and is refused. The key list shows that no folder with
            // an empty name reached the service.
            var o = Phone(Login, "tap Documenti", "tap Nuova cartella", "tap Salva",
                "tap Nuova cartella", "type 1 Lavoro", "tap Salva",
                "tap Nuova cartella", "type 1 Lavoro", "tap Salva #1");
            Assert.Contains("> Lavoro | Modificato: ", After(o, "tap Salva"));
            Assert.Contains("La cartella è già esistente", After(o, "tap Salva #1"));
            Assert.Equal(new[] { "Documenti/", "Documenti/Lavoro/", "Documenti/benvenuto.txt", "Documenti/nota.txt", "SecureVault/" }, Keys());
        }

        [Fact]
        public void RenameFromTheRowMenuRenamesAFileAndAFolderAndRefusesAnExistingName()
        {
            // Renaming Documenti with nothing typed gets the folder-exists message. Renaming it to
            // Lavoro carries its files along, as the key list shows.
            var o = Phone(Login,
                "tap Documenti ivFlip", "menu Rinomina", "tap Rinomina #1", "tap OK",
                "tap Documenti ivFlip", "menu Rinomina", "type 1 Lavoro", "tap Rinomina",
                "tap Lavoro", "tap benvenuto.txt ivFlip", "menu Rinomina", "type 1 saluti.txt", "tap Rinomina");
            Assert.Contains("La cartella è già esistente", After(o, "tap Rinomina #1"));
            var end = After(o, "tap Rinomina");
            Assert.Contains("> Lavoro [ivFileIcon=ic_back]", end);
            Assert.Contains("> saluti.txt | ", end);
            Assert.Equal(new[] { "Lavoro/", "Lavoro/nota.txt", "Lavoro/saluti.txt", "SecureVault/" }, Keys());
        }

        [Fact]
        public void MoveFromTheRowMenuAndOfASelectionPutsTheItemsInTheDestination()
        {
            // ivFileIcon selects rows, so two taps set the action mode to 2. The #1 variants are
            // the second uses of Lavoro and Sposta qui, this time for the selection.
            var o = Phone(Login, "tap Documenti", "tap Nuova cartella", "type 1 Lavoro", "tap Salva",
                "tap Nuova cartella", "type 1 Archivio", "tap Salva", "tap Nuova cartella", "type 1 Vecchi", "tap Salva",
                "tap nota.txt ivFlip", "menu Sposta", "tap Lavoro", "tap Sposta qui",
                "tap Archivio ivFileIcon", "tap Vecchi ivFileIcon", "menu Sposta", "tap Lavoro #1", "tap Sposta qui #1", "tap Lavoro");
            Assert.Contains("action mode \"2\": Elimina | Sposta", After(o, "tap Vecchi ivFileIcon"));
            var lavoro = After(o, "tap Lavoro");
            Assert.Contains("> Archivio | ", lavoro);
            Assert.Contains("> nota.txt | ", lavoro);
            // The moved folders keep their names under Lavoro, and nota.txt, moved from the row
            // menu, joins them.
            Assert.Equal(new[] { "Documenti/", "Documenti/Lavoro/", "Documenti/Lavoro/Archivio/", "Documenti/Lavoro/Vecchi/", "Documenti/Lavoro/nota.txt", "Documenti/benvenuto.txt", "SecureVault/" }, Keys());
        }

        [Fact]
        public void DeleteFromTheRowMenuAndOfASelectionRemovesTheItems()
        {
            // Annulla on the first confirmation keeps benvenuto.txt. The last Elimina deletes the
            // selected Documenti together with the new Vecchi folder inside it, leaving only
            // SecureVault/.
            var o = Phone(Login, "tap Documenti",
                "tap benvenuto.txt ivFlip", "menu Elimina", "tap Annulla", "tap benvenuto.txt ivFlip", "menu Elimina", "tap Elimina",
                "tap Nuova cartella", "type 1 Vecchi", "tap Salva", "back", "tap Documenti ivFileIcon", "menu Elimina", "tap Elimina #1");
            Assert.Contains("Sei sicuro di voler eliminare gli elementi selezionati?", After(o, "menu Elimina"));
            Assert.DoesNotContain("benvenuto.txt", After(o, "tap Elimina"));
            Assert.DoesNotContain("> Documenti", After(o, "tap Elimina #1"));
            Assert.Equal(new[] { "SecureVault/" }, Keys());
        }

        [Fact]
        public void DetailPageShowsThePreviewOpensSendsSharesRenamesMovesAndDeletes()
        {
            var jpg = Local("foto.jpg", "jpeg");
            // One detail page after another: foto.jpg is previewed, opened, shared, renamed to
            // immagine.jpg and moved into Lavoro. nota.txt is deleted from its own page, and
            // immagine.jpg is sent from Lavoro.
            var o = Phone("push " + jpg, Login, "tap Documenti", "tap Carica file", "tap Download", "tap foto.jpg",
                "tap Nuova cartella", "type 1 Lavoro", "tap Salva",
                "tap foto.jpg", "tap Scarica e mostra Anteprima", "tap Apri", "back",
                "tap Condividi", "back", "tap Rinomina", "type 1 immagine.jpg", "tap Rinomina #1",
                "tap immagine.jpg", "tap Sposta", "tap Lavoro", "tap Sposta qui",
                "tap nota.txt", "tap Elimina", "tap Elimina #1", "tap Lavoro", "tap immagine.jpg", "tap Invia file");
            // The preview is an image read from a local copy named foto.jpg.
            Assert.Matches("-- DetailPage \"foto.jpg\"\n<img=[^>]*/foto.jpg>", After(o, "tap Scarica e mostra Anteprima"));
            Assert.Contains("android.intent.action.VIEW, type image/jpeg, data file://", After(o, "tap Apri"));
            // SEND hands over a content URI of the downloaded copy, while Apri passes a file URI.
            Assert.Matches(@"android\.intent\.action\.SEND, .*STREAM=content://[^ ]*/Download/immagine\.jpg", After(o, "tap Invia file"));
            Assert.Contains("-- LinkSharingPage", After(o, "tap Condividi"));
            Assert.Contains("> immagine.jpg | ", After(o, "tap Rinomina #1"));
            Assert.Equal(new[] { "Documenti/", "Documenti/Lavoro/", "Documenti/Lavoro/immagine.jpg", "Documenti/benvenuto.txt", "SecureVault/" }, Keys());
        }

        /// <summary>The file is deleted by another client while its detail page is open.</summary>
        [Fact]
        public void APreviewWhoseDownloadFailedCanBeDownloadedAgain()
        {
            // A second client uploads foto.jpg before the phone starts, so the phone can open its
            // detail page.
            service.LoginAndLink();
            service.BL.OperationList.UploadFile("Documenti/foto.jpg", Encoding.UTF8.GetBytes("jpeg"));
            service.BL.OperationList.ProcessQueue();
            // The file is deleted from that client while the detail page is shown, so each preview
            // download fails. After the second OK, the button must be back with no busy state
            // left.
            var o = SecureDrive.Tests.Phone.Run(service.Url, new[] { Login, "tap Documenti", "tap foto.jpg" }, "-- DetailPage",
                () => { service.BL.OperationList.DeleteElement("Documenti/foto.jpg"); service.BL.OperationList.ProcessQueue(); },
                "tap Scarica e mostra Anteprima", "tap OK", "tap Scarica e mostra Anteprima", "tap OK");
            Assert.DoesNotContain("!! ", o);
            Assert.DoesNotContain("?? ", o);
            Assert.Contains("+-- dialog: Errore durante il download", After(o, "tap Scarica e mostra Anteprima"));
            var end = After(o, "tap OK");
            Assert.DoesNotContain("(busy...)", end);
            Assert.Contains("{Scarica e mostra Anteprima}", end);
        }

        [Fact]
        public void SendingASelectionByMailDownloadsTheFilesAndAttachesThem()
        {
            // With two files selected, Invia file downloads both and offers them together in a
            // SEND_MULTIPLE chooser.
            var o = Phone("push " + Local("relazione.pdf", "pdf"), Login, "tap Documenti", "tap Carica file", "tap Download", "tap relazione.pdf",
                "tap nota.txt ivFileIcon", "tap relazione.pdf ivFileIcon", "menu Invia file");
            Assert.Matches(@"chooser ""Invia file"" for android\.intent\.action\.SEND_MULTIPLE, .*STREAM=\[file://[^ ]*/Download/Documenti/nota\.txt, file://[^ ]*/Download/Documenti/relazione\.pdf\]",
                After(o, "menu Invia file"));
        }

        [Fact]
        public void MailIsNotOfferedWhileTheSelectionHoldsAFolderThatASearchHides()
        {
            // Lavoro is selected before the search for nota hides it. With a folder in the
            // selection, the action mode offers only Elimina and Sposta.
            var o = Phone(Login, "tap Documenti", "tap Nuova cartella", "type 1 Lavoro", "tap Salva",
                "tap Lavoro ivFileIcon", "type Cerca nota", "tap nota.txt ivFileIcon");
            Assert.Contains("action mode \"2\": Elimina | Sposta", After(o, "tap nota.txt ivFileIcon"));
        }
    }
}
