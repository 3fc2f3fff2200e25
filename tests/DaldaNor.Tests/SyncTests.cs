/*
 * Follows the periodic ping and the syncs after it. The first sync fills every table and downloads
 * each document and map. A later one deletes the records and files the server no longer has, and a
 * user deleted there. An updated quote whose new file is missing keeps its old record until the
 * file appears. A server that answers with an error status, or not at all, counts as unreachable,
 * and the cache stays.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace DaldaNor.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Built once and cloned for each Data call, since a JsonNode can belong to only one
        /// parent.
        /// </summary>
        static readonly JsonArray Users = BackOffice.TwoUsers();

        /// <summary>
        /// plans and devis set how many plans and quotes the server holds, numbered from 1; the
        /// other tables are always the same.
        /// </summary>
        static JsonObject Data(int plans, int devis)
        {
            return BackOffice.Data(
                plans: new JsonArray(Enumerable.Range(1, plans).Select(i => (JsonNode)BackOffice.Plan(i)).ToArray()),
                devis: new JsonArray(Enumerable.Range(1, devis).Select(i => (JsonNode)BackOffice.Document("devis", i, "Toiture")).ToArray()),
                procedures: new JsonArray(BackOffice.Document("procedure", 1, "Sécurité")),
                rapports: new JsonArray(BackOffice.Document("rapport", 1, "Mensuel")),
                niveaux: new JsonArray(BackOffice.Niveau(1, "RDC", "1"), BackOffice.Niveau(2, "ETAGE", "2")),
                usagers: (JsonArray)Users.DeepClone());
        }

        [Fact]
        public void ThePingSyncsEverythingAndALaterSyncDeletesWhatTheServerRemoved()
        {
            using (BackOffice server = new BackOffice(Data(3, 2)))
            using (AppSession app = new AppSession(server.Address))
            {
                // the 10 s ping finds the server, turns the indicator green and syncs
                app.Do("wait 10");
                // After the wait, the menu is polled for up to 5 s until the green wifi icon
                // appears.
                AppSession.WaitUntil(() => app.Do("menu").Contains("Paramètres | fas-wifi {Green}"), 5);
                app.WaitForStatus("Dernière mise à jour");
                string statuses = string.Join(" / ", app.Statuses);
                // Joining the messages with " / " checks their order: the plans check is directly
                // followed by the users check, and the plans completion by the start of the
                // last-update message.
                Assert.Contains(Resx.AppResource.strCheckingUpdate + " / " + Resx.AppResource.strCheckingUpdateUsers, statuses);
                Assert.Contains(Resx.AppResource.strUpdateCompletedPlans + " / " + Resx.AppResource.strLastUpdate.Split('{')[0], statuses);

                Assert.Equal(3, App.planRepository.GetAllPlan().Count);
                Assert.Equal(2, App.planRepository.GetAllDevis().Count);
                Assert.Single(App.planRepository.GetAllProcedures());
                Assert.Single(App.planRepository.GetAllRapports());
                Assert.Equal(2, App.planRepository.GetAllNiveau().Count);
                Assert.Equal(2, App.planRepository.GetAllUsager().Count);
                foreach (string file in new[] { "plan-1.pdf", "plan-3.pdf", "devis-2.pdf", "procedure-1.pdf", "rapport-1.pdf" })
                    Assert.True(File.Exists(app.File("documents", file)), file);
                // The maps are polled for, since they may arrive after the sync's last message.
                AppSession.WaitUntil(() => File.Exists(app.File("cartes", "RDC.jpg")) && File.Exists(app.File("cartes", "ETAGE.jpg")));

                // removed on the server: the last plan and quote, and a user deleted by another device
                server.Restart(Data(2, 1));
                // The first user returned for UpdateId=1 is posted to DeleteUsager; the checks
                // below show that this is the plain user, whom the sync must drop locally.
                server.Post("/NUsager/DeleteUsager", (JsonObject)server.Get("/NUsager/GetUsagersBorne?UpdateId=1")[0]);
                app.Sync();
                Assert.Equal(2, App.planRepository.GetAllPlan().Count);
                Assert.Single(App.planRepository.GetAllDevis());
                Assert.False(File.Exists(app.File("documents", "plan-3.pdf")));
                Assert.False(File.Exists(app.File("documents", "devis-2.pdf")));
                Assert.Null(App.planRepository.GetUsager("user@test.example"));
                Assert.NotNull(App.planRepository.GetUsager("admin@test.example"));

                // an updated quote whose new file the server lacks keeps its old record, and is
                // fetched again once the file is there
                JsonObject later = Data(2, 1);
                // A new file name with a higher UpdateId marks the quote as changed on the server.
                later["Devis"][0]["NomFichier"] = "devis-1b.pdf";
                later["Devis"][0]["UpdateId"] = 9;
                server.Restart(later);
                // Restart wrote devis-1b.pdf; deleting it leaves the server unable to serve the
                // quote's new file.
                File.Delete(Path.Combine(server.Dir, "documents", "devis-1b.pdf"));
                app.Sync();
                Assert.Equal("devis-1.pdf", App.planRepository.GetDevis(1).NomFichier);
                Assert.False(File.Exists(app.File("documents", "devis-1b.pdf")));
                // Once the two-page file is back on the server, the next sync must download it,
                // and the local copy must match it byte for byte.
                File.WriteAllBytes(Path.Combine(server.Dir, "documents", "devis-1b.pdf"), BackOffice.Pdf(2));
                app.Sync();
                Assert.Equal(BackOffice.Pdf(2), File.ReadAllBytes(app.File("documents", "devis-1b.pdf")));

                // a server that answers the ping with an error status is not reachable
                server.Stop();
                // A listener on the freed port answers 404 to every request, so the ping gets a
                // reply with an error status.
                using (HttpListener other = new HttpListener())
                {
                    other.Prefixes.Add("http://" + server.Address + "/");
                    other.Start();
                    Task.Run(() =>
                    {
                        while (other.IsListening)
                        {
                            HttpListenerContext context = other.GetContext();
                            context.Response.StatusCode = 404;
                            context.Response.Close();
                        }
                    });
                    // IsServerReachable returns a task; it is started through Ui and waited on
                    // with Result.
                    Assert.False(app.Ui(() => App.IsServerReachable()).Result);
                    Assert.Contains("Paramètres | fas-broadcast-tower {Red}", app.Do("menu"));
                }

                // server down: red indicator, the cache stays
                Assert.False(app.Ui(() => App.IsServerReachable()).Result);
                Assert.Contains("Paramètres | fas-broadcast-tower {Red}", app.Do("menu"));
                Assert.Equal(2, App.planRepository.GetAllPlan().Count);
            }
        }
    }
}
