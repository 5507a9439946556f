/*
 * Drives a scripted phone against a Service instance and checks the access jobs: login and device
 * linking, an unreachable server, the Ricordami PIN and its three attempts, coming back from the
 * background, unlinked devices, settings, account usage and the background queue. Each test builds
 * one command array with Steps and Pin, runs it through Phone.Run and cuts single screens out of
 * the printed output with After. A test that needs the phone's state to outlast a run passes the
 * same temporary data folder to several runs. Device reads back, through the service's own BL
 * client, how the account lists the phone, so tests can compare ids and last-login times across
 * runs.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SecureDrive.Model.Login;
using Xunit;

namespace SecureDrive.Tests
{
    /// <summary>The jobs of access, PIN, settings, account and devices, done on the phone against the service stand-in.</summary>
    public class AccessJobsTests
    {
        /// <summary>
        /// The credential steps typed on the login page; on their own they only fill the fields.
        /// </summary>
        static readonly string[] Mario = { "type Username mario", "type Password password1" };
        /// <summary>
        /// Log in with Ricordami on and set the PIN 1234, typed once and again to confirm. These
        /// steps hold two tap CONFERMA, so a later PIN in the same run is the third.
        /// </summary>
        static readonly string[] Remembered = Mario.Concat(new[] { "toggle Ricordami", "tap ACCEDI" }).Concat(Pin("1234")).Concat(Pin("1234")).ToArray();

        /// <summary>
        /// Turns each digit into a typing step on the box numbered from 1, then confirms:
        /// Pin("1234") gives type 1 1, type 2 2, type 3 3, type 4 4, tap CONFERMA.
        /// </summary>
        static string[] Pin(string pin) => pin.Select((d, i) => "type " + (i + 1) + " " + d).Append("tap CONFERMA").ToArray();
        /// <summary>
        /// Flattens single commands and command arrays in order. A part that is neither a string
        /// nor a string array makes the cast throw InvalidCastException.
        /// </summary>
        static string[] Steps(params object[] parts) => parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

        /// <summary>The screen shown after the n-th time the command was typed (1 = first, 0 = last).</summary>
        static string After(string screens, string command, int n = 0)
        {
            // Each command's block starts after a blank line and "> ". Testing for the command
            // plus a newline keeps tap nota.txt from matching a longer command such as tap
            // nota.txt ivFlip.
            var shown = screens.Split("\n\n> ").Where(b => b.StartsWith(command + "\n")).ToList();
            // n counts from 1 and n = 0 takes the last block. An n past the number of matches
            // throws ArgumentOutOfRangeException, which fails the test.
            var block = shown[n > 0 ? n - 1 : shown.Count - 1];
            // Drops the block's first line, the echoed command, leaving only the screen.
            return block.Substring(block.IndexOf('\n') + 1);
        }

        /// <summary>
        /// A fresh empty folder for the phone's stored data. Runs given the same folder see what
        /// earlier runs left, such as the remembered PIN, and each test that makes one deletes it.
        /// </summary>
        static string Data() => Directory.CreateTempSubdirectory("sdphone").FullName;

        /// <summary>The device's client as the account lists it (the test's BL logs in with the password).</summary>
        static Model.ClientList.Client_List Device(Service s, string password = "password1")
        {
            // Result blocks on the login. The assert fails the test when the password is refused,
            // as it is after a password change.
            Assert.True(s.BL.Login(new LoginParams { Username = "mario", Password = password }).Result);
            // Single fails unless exactly one listed client has a hostname other than telefono.
            return s.BL.GetClientList(false).Data.ClientList.Single(c => c.hostname != "telefono");
        }

        [Fact]
        public void LoginLinksTheDeviceAndOpensItsSessionByChallenge()
        {
            using var s = new Service();
            // The first ACCEDI goes with empty fields and is checked below to fail with the login
            // page still shown. The second, after the credentials, must open the files.
            var screens = Phone.Run(s.Url, Steps("tap ACCEDI", "tap Riprova", Mario, "tap ACCEDI"));
            Assert.DoesNotContain("!! ", screens);
            Assert.StartsWith("== MainActivity\n-- LoginPage", After(screens, "tap ACCEDI", 1));
            Assert.Contains("Nome utente o password errati", After(screens, "tap ACCEDI", 1));
            var files = After(screens, "tap ACCEDI");
            Assert.Contains("-- FilePage", files);
            Assert.Contains("menu: Condivisioni | My SecureDrive | Impostazioni", files);
            var device = Device(s);
            // The login has to leave the phone's client listed as connected, with platform
            // ANDROID.
            Assert.True(device.connected);
            Assert.Equal("ANDROID", device.platform);
        }

        [Fact]
        public void LoginAgainstAStoppedServiceSaysItIsUnreachable()
        {
            // Binding port 0 lets the system pick a free port. Stopping the listener right away
            // leaves a URL on which nothing accepts connections.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var screen = After(Phone.Run(url, Steps(Mario, "tap ACCEDI")), "tap ACCEDI");
            Assert.Contains("Il server non è raggiungibile", screen);
            Assert.Contains("-- LoginPage", screen);
        }

        [Fact]
        public void RicordamiSetsAPinThatTheNextStartAsksForAndThreeWrongOnesForget()
        {
            using var s = new Service();
            var data = Data();
            // The CONFERMA count in this run: 1 with only two digits typed, 2 the PIN 1234, 3 the
            // confirmation 1239, which does not match, and 4, the last, 1234 again, which opens
            // the files.
            var first = Phone.Run(s.Url, data, true, Steps(Mario, "toggle Ricordami", "tap ACCEDI", "type 1 1", "type 2 2", "tap CONFERMA", "tap OK",
                Pin("1234"), Pin("1239"), "tap OK", Pin("1234")));
            Assert.Contains("Inserire PIN prima di procedere", After(first, "tap CONFERMA", 1));
            Assert.Contains("Errore nella conferma PIN", After(first, "tap CONFERMA", 3));
            Assert.Contains("-- FilePage", After(first, "tap CONFERMA"));
            // The last login of this first run, compared after the PIN start below.
            var linked = Device(s).last_login;

            // A restart on the same folder. The wrong PIN 1111 costs attempt 1 of 3, then 1234
            // opens the root folder and must move the device's last login forward.
            var next = Phone.Run(s.Url, data, false, Steps(Pin("1111"), "tap OK", Pin("1234")));
            Assert.StartsWith("== RequestPINActivity", next.Split('\n')[1]);
            Assert.Contains("PIN errato. Tentativo n.1 di 3.", After(next, "tap CONFERMA", 1));
            Assert.Contains("> Documenti | ", After(next, "tap CONFERMA"));
            Assert.True(Device(s).last_login > linked);

            // Three wrong PINs in a row. The second CONFERMA reports attempt 2 of 3 and the third
            // returns to the login page with the username empty. A later start on the same folder
            // also shows the login page, so the remembered login is gone.
            var forgot = Phone.Run(s.Url, data, false, Steps(Pin("1111"), "tap OK", Pin("2222"), "tap OK", Pin("3333")));
            Assert.Contains("PIN errato. Tentativo n.2 di 3.", After(forgot, "tap CONFERMA", 2));
            Assert.Contains("-- LoginPage\nUsername: []", After(forgot, "tap CONFERMA"));
            Assert.Contains("-- LoginPage", Phone.Run(s.Url, data, false));
            Directory.Delete(data, true);
        }

        /// <summary>Between the phone and the service: unplugged, each connection is dropped (the service is unreachable).</summary>
        sealed class Cable : System.IDisposable
        {
            /// <summary>
            /// Port 0 again: the relay listens on a free loopback port, which becomes Url.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// volatile because the accept loop reads it on another thread while the test changes
            /// it.
            /// </summary>
            public volatile bool Plugged = true;
            public readonly string Url;

            public Cable(string url)
            {
                var to = new System.Uri(url);
                listener.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
                // The accept loop never ends on its own. Dispose stops the listener, which makes
                // the pending accept fail and ends the task.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var phone = await listener.AcceptTcpClientAsync();
                        // Plugged is checked only when a connection is accepted, so connections
                        // already relayed stay open after unplugging.
                        if (!Plugged) { phone.Close(); continue; }
                        // Each phone connection gets its own connection to the service, and the
                        // two are copied both ways. When one direction's copy ends, the socket on
                        // the other side is closed.
                        var service = new TcpClient();
                        await service.ConnectAsync(to.Host, to.Port);
                        _ = phone.GetStream().CopyToAsync(service.GetStream()).ContinueWith(_ => service.Close());
                        _ = service.GetStream().CopyToAsync(phone.GetStream()).ContinueWith(_ => phone.Close());
                    }
                });
            }

            public void Dispose() => listener.Stop();
        }

        [Fact]
        public void AfterAFailedAutomaticLoginRicordamiWithTheStoredPinOpensTheFiles()
        {
            using var s = new Service();
            using var cable = new Cable(s.Url);
            var data = Data();
            // First run through the cable, plugged in: the login with Ricordami and PIN 1234
            // reaches the files.
            Assert.Contains("-- FilePage", After(Phone.Run(cable.Url, data, true, Remembered), "tap CONFERMA"));
            cable.Plugged = false;
            // Unplugged, the PIN start cannot reach the service. The action that plugs the cable
            // in again is passed with the text Accesso non riuscito. The later Ricordami and
            // ACCEDI have no credentials typed, so the stored ones must serve. The folder is
            // deleted before the asserts, so a failing assert leaves none behind.
            var screens = Phone.Run(cable.Url, data, false, Pin("1234"), "Accesso non riuscito", () => cable.Plugged = true, Steps("tap OK", "toggle Ricordami", "tap ACCEDI"));
            Directory.Delete(data, true);
            Assert.Contains("-- LoginPage", After(screens, "tap OK"));
            Assert.Contains("> Documenti | ", After(screens, "tap ACCEDI"));
        }

        [Fact]
        public void ComingBackAsksThePinAndALostSessionGoesBackToLogin()
        {
            using var s = new Service();
            // The local file sits in its own temporary folder, which the end of the test deletes
            // through GetDirectoryName.
            var local = Path.Combine(Data(), "dopo.txt");
            File.WriteAllText(local, "dopo");
            // Back over the detail page that was open when the app came back, then an upload into the folder shown.
            var screens = Phone.Run(s.Url, Steps("push " + local, Remembered, "tap Documenti", "tap nota.txt", "home", "open", Pin("1234"),
                "back", "tap Carica file", "tap Download", "tap dopo.txt", "menu Impostazioni", "tap Client autorizzati", "tap IconMenuClient", "menu Scollega", "back", "back", "tap Documenti", "tap OK", Pin("1234")));
            Assert.DoesNotContain("!! ", screens);
            // open brings the app back from home and must ask for the PIN. After the two CONFERMA
            // of Remembered this PIN is the third, and it must return to nota.txt's detail page.
            Assert.Contains("-- RequestPINPage", After(screens, "open"));
            Assert.Contains("-- DetailPage \"nota.txt\"", After(screens, "tap CONFERMA", 3));
            // The first back leaves the detail page for the folder list with its Cerca menu.
            Assert.Contains("menu: Cerca | ", After(screens, "back", 1));
            // Scollega in the client list unlinks the phone. The next folder load is refused, and
            // the PIN entered after OK leads to the login activity.
            Assert.Contains("Non sei più autorizzato. Ora verrai rimandato alla login", After(screens, "tap Documenti"));
            var login = After(screens, "tap CONFERMA");
            Assert.StartsWith("== LoginActivity", login);
            Assert.Contains("Il tuo dispositivo non è più autorizzato. Rifai la login", login);
            Directory.Delete(Path.GetDirectoryName(local), true);
            // The upload done before the unlink must have reached the service, read here through a
            // second client.
            s.LoginAndLink();
            Assert.Contains("Documenti/dopo.txt", s.Keys());
        }

        [Fact]
        public void ADeviceUnlinkedFromAnotherClientIsToldSoAndLinksAgain()
        {
            using var s = new Service();
            var data = Data();
            // old is set inside the action, so the check after the second run can tell that
            // linking again made a new client id.
            int old = 0;
            // Unlinked while the phone shows its settings: its client list comes back empty.
            var settings = Phone.Run(s.Url, data, true, Steps(Remembered, "menu Impostazioni"), "-- SettingPage", () => Assert.True(s.BL.UnlinkClient(old = Device(s).id).Result),
                new[] { "tap Client autorizzati" });
            Assert.DoesNotContain("!! ", settings);
            // EndsWith: nothing follows the page title, so the unlinked phone's list is empty.
            Assert.EndsWith("-- ClientListPage \"Client autorizzati\"", After(settings, "tap Client autorizzati"));

            // The PIN start finds the device no longer authorized. After OK, a full login links it
            // again.
            var screens = Phone.Run(s.Url, data, false, Steps(Pin("1234"), "tap OK", Mario, "tap ACCEDI"));
            Directory.Delete(data, true);
            Assert.Contains("Il tuo dispositivo non è più autorizzato. Rifai la login", After(screens, "tap CONFERMA"));
            Assert.Contains("-- FilePage", After(screens, "tap ACCEDI"));
            var device = Device(s);
            Assert.NotEqual(old, device.id);
            Assert.True(device.connected);
        }

        [Fact]
        public void SettingsListAndUnlinkClientsChangeThePasswordSaveItAndOpenTheirPages()
        {
            using var s = new Service();
            // Another client is linked before the phone logs in. The phone's list must show
            // telefono and lose it after Scollega.
            s.LoginAndLink();
            var data = Data();
            // Password attempts in order: the same password is refused, breve is under 8
            // characters, password2 with the repeat password3 does not match, and password2
            // repeated is saved and returns to the settings page. Salva password asks for a new
            // PIN, and toggling it again turns it off. Back count: 1 after Scollega, 2 after
            // Elenco Sessioni, 3 from the About page with no menu, and 4 to the files.
            var screens = Phone.Run(s.Url, data, true, Steps(Mario, "tap ACCEDI", "menu Impostazioni",
                "tap Client autorizzati", "tap telefono IconMenuClient", "menu Scollega", "back", "tap Elenco Sessioni", "back",
                "tap Modifica Password", "type \"Password attuale\" password1", "type \"Nuova password\" password1", "tap SALVA", "tap OK",
                "type \"Nuova password\" breve", "tap SALVA", "tap OK", "type \"Nuova password\" password2", "type Ripeti password3", "tap SALVA", "tap OK",
                "type Ripeti password2", "tap SALVA",
                "toggle Salva password", Pin("1234"), Pin("1234"), "toggle Salva password",
                "tap Informazioni", "back", "back", "menu Impostazioni", "tap Supporto"));
            Assert.DoesNotContain("!! ", screens);
            var clients = After(screens, "tap Client autorizzati");
            Assert.Contains("> telefono | ANDROID", clients);
            Assert.DoesNotContain("telefono", After(screens, "menu Scollega"));
            Assert.Contains("-- ClientListPage \"Elenco sessioni\"\n> GENERIC", After(screens, "tap Elenco Sessioni"));
            Assert.Contains("La nuova password deve essere diversa dalla precedente", screens);
            Assert.Contains("La password deve essere minimo di 8 caratteri", screens);
            Assert.Contains("Le due password non corrispondono. Reinserire la conferma", screens);
            Assert.Contains("-- SettingPage", After(screens, "tap SALVA"));
            Assert.Contains("-- SetPINPage", After(screens, "toggle Salva password", 1));
            Assert.Contains("[x] Salva password", After(screens, "tap CONFERMA"));
            Assert.Contains("[ ] Salva password", After(screens, "toggle Salva password"));
            Assert.Contains("-- AboutPage", After(screens, "tap Informazioni"));
            Assert.DoesNotContain("menu:", After(screens, "back", 3));
            Assert.Contains("menu: Condivisioni | My SecureDrive | Impostazioni", After(screens, "back", 4));
            // Supporto hands a VIEW intent to another app, with the BL's base URL as its data.
            Assert.Contains("* Opened in another app: android.intent.action.VIEW, data " + s.BL.BaseURL, After(screens, "tap Supporto"));
            // Device asserts a login with password2. The old password must then be refused, and
            // with Salva password off a new start shows the login page.
            Device(s, "password2");
            Assert.False(s.BL.Login(new LoginParams { Username = "mario", Password = "password1" }).Result);
            Assert.Contains("-- LoginPage", Phone.Run(s.Url, data, false));
            Directory.Delete(data, true);
        }

        [Fact]
        public void MySecureDriveShowsTheAccountUsageAndLastModification()
        {
            // A new account, with no files of its own.
            using var s = new Service(@"[{ ""username"": ""mario"", ""password"": ""password1"", ""email"": ""mario@example.com"", ""quota"": 1000000 }]");
            // This account is seeded with no files, so Store.Load gives it only the empty
            // SecureVault/ folder.
            var page = After(Phone.Run(s.Url, Steps(Mario, "tap ACCEDI", "menu My SecureDrive")), "menu My SecureDrive");
            Assert.Contains("-- MySecureDrivePage", page);
            Assert.Contains("Account: mario@example.com", page);
            // The quota of 1000000 bytes is 1000000 / 1048576 = 0.95 MB, and nothing is used, so 0
            // MB and 0%. The decimal sign follows the culture, hence [.,].
            Assert.Matches(@"Spazio utilizzato: 0 MB di 0[.,]95 MB \(0%\)", page);
            Assert.Contains("Ultima modifica: ", page);
        }

        [Fact]
        public void QueuedOperationsRunInTheBackgroundServiceAndTheListRefreshes()
        {
            using var s = new Service();
            // ivFlip on the row opens its menu, and Rinomina sends the rename through the queue
            // run by the background service.
            var screens = Phone.Run(s.Url, Steps(Mario, "tap ACCEDI", "tap Documenti", "tap benvenuto.txt ivFlip", "menu Rinomina", "type 1 saluti.txt", "tap Rinomina"));
            var done = After(screens, "tap Rinomina");
            Assert.Contains("* Notification: SecureDrive: Operazioni in corso...", done);
            Assert.Contains("> saluti.txt", done);
            Assert.Contains("- Ultima modifica", done);
            Assert.DoesNotContain("notification 64", done);
            // The BL logs in to read the service's file set, where the renamed key must be.
            s.BL.Login(new LoginParams { Username = "mario", Password = "password1" });
            Assert.Contains("Documenti/saluti.txt", s.Keys());
        }

        /// <summary>The PIN login builds the file page again; the file is deleted meanwhile by another client, so the queued rename fails.</summary>
        [Fact]
        public void AFailedQueuedOperationIsToldOnceAfterThePinLogin()
        {
            using var s = new Service();
            // While the phone shows nota.txt, a second client deletes it and runs its own queue.
            // The phone's later rename then targets a file the service no longer has.
            var screens = Phone.Run(s.Url, Steps(Remembered, "tap Documenti"), "> nota.txt",
                () => { s.LoginAndLink(); s.BL.OperationList.DeleteElement("Documenti/nota.txt"); s.BL.OperationList.ProcessQueue(); },
                "tap nota.txt ivFlip", "menu Rinomina", "type 1 saluti.txt", "tap Rinomina");
            Assert.DoesNotContain("!! ", screens);
            // The failure message must appear exactly once on the screen after the last Rinomina.
            Assert.Single(Regex.Matches(After(screens, "tap Rinomina"), "Non è stato possibile completare l'operazione in corso"));
        }
    }
}
