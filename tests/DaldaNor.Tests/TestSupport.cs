/*
 * Harness for the app tests. AppSession starts the app's terminal host in this process over a
 * fresh data folder and drives it by text commands. BackOffice runs an HTTP server on a free
 * loopback port over a folder it fills with the JSON records and their files. A test builds
 * records with the static Data, Plan, Document, Niveau and Usager helpers, starts a BackOffice on
 * them, then opens an AppSession pointed at its Address. Because App's static state is shared by
 * every session, test parallelization is off for the assembly, and each AppSession resets those
 * flags, waits out a running sync and, when disposed, replaces the main page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using DaldaNor.Helpers;
using DaldaNor.Server;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Terminal;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DaldaNor.Tests
{
    /// <summary>
    /// One start of the app through DaldaNor.Terminal's setup, over its own data folder
    /// (LocalApplicationData is $XDG_DATA_HOME here).
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        /// <summary>
        /// The host returned by Program.Start; Execute runs one text command on it and returns the
        /// screen as text.
        /// </summary>
        public readonly TerminalHost Host;
        /// <summary>
        /// The folder the app keeps its files under; giving it to a new AppSession starts the app
        /// again on the same cache and settings.
        /// </summary>
        public readonly string Data;
        /// <summary>
        /// The part of each OnStatus message before its first '|'. It is written from the messaging
        /// callback and read by the tests, so every access takes its lock.
        /// </summary>
        readonly List<string> statuses = new List<string>();

        /// <summary>
        /// serverAddress null skips setting Settings.ServerURL; data null gives a new random folder
        /// under the temp path.
        /// </summary>
        public AppSession(string serverAddress = null, string data = null)
        {
            // the sessions share this process: a sync still running from the last one ends first
            WaitUntil(() => !App.IsUpdateRunning, 60);
            TerminalPlatform.WaitIdle();
            Data = data ?? Path.Combine(Path.GetTempPath(), "daldanor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            // Set before Program.Start so that the app, once started, already uses Data as its
            // folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
            // a new process starts with these app-wide flags unset
            App.IsLoggedIn = App.IsAdmin = App.IsManagementMode = App.IsConnected = false;
            App.loggedUsager = null;
            // Set before the host starts, so its first checks already use this server.
            if (serverAddress != null)
                Settings.ServerURL = serverAddress;
            // Subscribed before the start so that statuses sent during startup are kept; a message
            // "A|B" is kept as "A".
            MessagingCenter.Subscribe<MasterPage, string>(this, "OnStatus", (sender, args) =>
            {
                lock (statuses) statuses.Add(args.Split('|')[0]);
            });
            Host = DaldaNor.Terminal.Program.Start();
        }

        public string Do(string command)
        {
            return Host.Execute(command);
        }

        /// <summary>
        /// Runs a command whose work goes over the network, and shows the page again until it
        /// holds text.
        /// </summary>
        public string Do(string command, string text)
        {
            // Polls every 100 ms; after 15 s it returns the last screen without failing, and the
            // caller's assertion then reports what is missing.
            string screen = Do(command);
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!screen.Contains(text) && DateTime.Now < end)
            {
                Thread.Sleep(100);
                screen = Do("show");
            }
            return screen;
        }

        /// <summary>
        /// Connexion in the menu, then the login page's fields and button.
        /// </summary>
        public string Login(string email, string password)
        {
            // Fields are addressed by view number: 2 is the email and 3 the password on the login
            // page.
            Do("tap \"fas-sign-in-alt | Connexion\"");
            Do("type 2 " + email);
            Do("type 3 " + password);
            return Do("tap Connexion");
        }

        /// <summary>
        /// Runs action through TerminalPlatform.Invoke and returns its result; void calls are
        /// wrapped in a lambda returning 0.
        /// </summary>
        public T Ui<T>(Func<T> action)
        {
            return TerminalPlatform.Invoke(action);
        }

        public string File(params string[] parts)
        {
            // A path under Data; for example, File("documents", "devis-3.pdf") gives
            // Data/documents/devis-3.pdf, and no parts gives Data itself.
            return Path.Combine(new[] { Data }.Concat(parts).ToArray());
        }

        public List<string> Statuses
        {
            // A copy taken under the lock, so callers can enumerate it while new statuses arrive.
            get { lock (statuses) return statuses.ToList(); }
        }

        /// <summary>
        /// Runs MasterPage.CheckForUpdate (what Actualiser does) and waits for its last-update
        /// message.
        /// </summary>
        public void Sync()
        {
            // Cleared first so that the wait below cannot be met by the last-update message of an
            // earlier sync.
            lock (statuses) statuses.Clear();
            Ui(() => { App.masterPage.CheckForUpdate(); return 0; });
            // strLastUpdate is a format with a '{' placeholder, so only its fixed text before the
            // brace can be matched with StartsWith.
            WaitForStatus(Resx.AppResource.strLastUpdate.Split('{')[0]);
        }

        /// <summary>
        /// Runs a command that syncs, waits for the last-update message and shows the page.
        /// </summary>
        public string SyncBy(string command)
        {
            // Cleared before the command runs, for the same reason as in Sync.
            lock (statuses) statuses.Clear();
            Do(command);
            WaitForStatus(Resx.AppResource.strLastUpdate.Split('{')[0]);
            // The screen is shown again after the wait so that it holds the page as the sync
            // rebuilt it.
            return Do("show");
        }

        public void WaitForStatus(string start)
        {
            // Allows 30 s, twice the default of WaitUntil, then waits for the platform to be idle
            // before the test reads the screen.
            WaitUntil(() => Statuses.Any(s => s.StartsWith(start)), 30);
            TerminalPlatform.WaitIdle();
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 15)
        {
            // The condition is tested before the deadline, so one already true returns at once; a
            // false one is retried every 100 ms, and TimeoutException is thrown once the seconds
            // have passed.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not met in " + seconds + " s");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The pages shown disappear, as when the app closes, so that they stop answering the
        /// toolbar's messages of the next session.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribed first so that messages from the next session's app are not added to
            // this session's list.
            MessagingCenter.Unsubscribe<MasterPage, string>(this, "OnStatus");
            Ui(() => Application.Current.MainPage = new ContentPage());
            Do("show");
        }
    }

    /// <summary>
    /// The server stand-in, started in this process on a data folder the test makes.
    /// </summary>
    public sealed class BackOffice : IDisposable
    {
        /// <summary>
        /// Each instance has its own random folder, kept across Restart; each Restart writes the
        /// files for its data again and leaves any others as they are.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "daldanor-server", Guid.NewGuid().ToString("N"));
        public readonly string Address;
        /// <summary>
        /// Null while stopped; Stop checks it.
        /// </summary>
        WebApplication server;

        public BackOffice(JsonObject data)
        {
            // Port 0 makes the system pick a free port. The listener is stopped at once so the
            // server can bind that port, which then stays the same across every Restart.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Restart(data);
        }

        /// <summary>
        /// Stops the server and starts it again on data.
        /// </summary>
        public void Restart(JsonObject data)
        {
            // Stop comes first, so Restart also serves as the first start and frees the port
            // before it is bound again.
            Stop();
            foreach (string folder in new[] { "documents", "cartes", "files" })
                Directory.CreateDirectory(Path.Combine(Dir, folder));
            // Each record of the four document tables gets a two-page PDF named by its NomFichier;
            // a missing table counts as empty.
            foreach (string table in new[] { "Plans", "Devis", "Procedures", "Rapports" })
                foreach (JsonNode record in (JsonArray)data[table] ?? new JsonArray())
                    System.IO.File.WriteAllBytes(Path.Combine(Dir, "documents", (string)record["NomFichier"]), Pdf(2));
            // Each level's map is written as Code + ".jpg" with the same four fixed bytes.
            foreach (JsonNode level in (JsonArray)data["Niveaux"] ?? new JsonArray())
                System.IO.File.WriteAllBytes(Path.Combine(Dir, "cartes", (string)level["Code"] + ".jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // The privacy policy is written with one page, which is what SettingsTests waits for.
            System.IO.File.WriteAllBytes(Path.Combine(Dir, "files", "politique.pdf"), Pdf(1));
            // The whole data object goes into Dir as data.json before the server is built on Dir.
            System.IO.File.WriteAllText(Path.Combine(Dir, "data.json"), data.ToJsonString());
            server = ServerStandIn.Build(Dir, "http://" + Address);
            // Waited on, so a test's next request finds the server listening.
            server.StartAsync().Wait();
        }

        public void Stop()
        {
            if (server != null)
            {
                server.StopAsync().Wait();
                ((IDisposable)server).Dispose();
                // Nulled so that a second Stop, or Dispose after Stop, does nothing.
                server = null;
            }
        }

        public JsonArray Get(string path)
        {
            // Blocking GET whose body is parsed as a JSON array; tests use it to read what the
            // server holds, such as its user list.
            using (HttpClient client = new HttpClient())
                return (JsonArray)JsonNode.Parse(client.GetStringAsync("http://" + Address + path).Result);
        }

        public void Post(string path, JsonObject record)
        {
            // Sends record as UTF-8 JSON; a non-success status throws HttpRequestException.
            using (HttpClient client = new HttpClient())
                client.PostAsync("http://" + Address + path, new StringContent(record.ToJsonString(), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// A minimal PDF of that many pages.
        /// </summary>
        public static byte[] Pdf(int pages)
        {
            // Object 1 is the catalog and object 2 the page tree, whose /Count holds the page
            // count; pages follow from object 3, so Pdf(2) adds objects 3 and 4.
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Count " + pages + " >> endobj\n");
            for (int i = 0; i < pages; i++)
                pdf.Append((3 + i) + " 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] >> endobj\n");
            return Encoding.ASCII.GetBytes(pdf.Append("%%EOF\n").ToString());
        }

        public static JsonObject Data(JsonArray plans = null, JsonArray devis = null, JsonArray procedures = null, JsonArray rapports = null, JsonArray niveaux = null, JsonArray usagers = null)
        {
            // Any table left null becomes an empty array, so all six keys are always present.
            return new JsonObject
            {
                ["Plans"] = plans ?? new JsonArray(),
                ["Devis"] = devis ?? new JsonArray(),
                ["Procedures"] = procedures ?? new JsonArray(),
                ["Rapports"] = rapports ?? new JsonArray(),
                ["Niveaux"] = niveaux ?? new JsonArray(),
                ["Usagers"] = usagers ?? new JsonArray()
            };
        }

        public static JsonObject Plan(int id, string auteur = "Tremblay")
        {
            // UpdateId equals the id, and the day in DateCreation is id % 28 + 1 on two digits, so
            // plan 45 gets 18.
            return new JsonObject
            {
                ["PlanId"] = id, ["Nom"] = "Plan " + id, ["NomFichier"] = "plan-" + id + ".pdf", ["DateCreation"] = "2026-01-" + (id % 28 + 1).ToString("00"),
                ["Auteur"] = auteur, ["FormatPlan"] = "A1", ["UpdateId"] = id, ["NiveauId"] = 1, ["TypePlan"] = "Électricité", ["Niveau"] = "RDC", ["Commentaires"] = "plan n° " + id
            };
        }

        /// <summary>
        /// A quote, procedure or report: they share one shape.
        /// </summary>
        public static JsonObject Document(string prefix, int id, string type2)
        {
            // Every document kind keys on PlanId, and NomFichier is prefix-id.pdf, for example
            // devis-3.pdf.
            return new JsonObject
            {
                ["PlanId"] = id, ["Nom"] = prefix + " " + id, ["NomFichier"] = prefix + "-" + id + ".pdf", ["DateCreation"] = "2026-02-01",
                ["Auteur"] = "Gagnon", ["UpdateId"] = id, ["Type2"] = type2, ["Description"] = prefix + " description " + id
            };
        }

        public static JsonObject Niveau(int id, string code, string displayOrder, string display = "1", int updateId = 0)
        {
            // Properties is a JSON text nested in the record, with DisplayOrder and Display as
            // strings; an updateId of 0 makes UpdateId follow the id.
            return new JsonObject
            {
                ["NiveauId"] = id, ["Description"] = "Niveau " + code, ["Code"] = code,
                ["Properties"] = "{\"DisplayOrder\":\"" + displayOrder + "\",\"Display\":\"" + display + "\"}", ["UpdateId"] = updateId == 0 ? id : updateId
            };
        }

        public static JsonObject Usager(string nom, string email, string password, int rights, int updateId)
        {
            // The Hash from EncryptHash carries both the password and the rights; UsagerId and
            // UpdateId take the same number.
            return new JsonObject
            {
                ["UsagerGuid"] = Guid.NewGuid().ToString(), ["UsagerId"] = updateId, ["Nom"] = nom, ["Email"] = email,
                ["Hash"] = MyEncryption.EncryptHash(password, rights), ["UpdateId"] = updateId, ["IsDirty"] = false, ["Action"] = "none"
            };
        }

        /// <summary>
        /// The usual two users: an administrator and a plain user.
        /// </summary>
        public static JsonArray TwoUsers()
        {
            // Rights 2 make the first user an administrator and rights 0 make the second a plain
            // user; their UpdateIds are 1 and 2.
            return new JsonArray(Usager("Admin", "admin@test.example", "admin123", 2, 1), Usager("Utilisateur", "user@test.example", "user123", 0, 2));
        }
    }
}
