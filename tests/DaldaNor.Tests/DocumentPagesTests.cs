/*
 * Drives the app through AppSession against a BackOffice server to check the document pages.
 * Quotes, procedures and reports must be grouped under their Type2 heading, and each row must open
 * its PDF page, downloading and caching the file when it is missing. It also checks what the app
 * shows when the server has lost a file or is stopped. The second test goes through the PDF page's
 * toolbar (print, download, procedure popup) and has an administrator remove a plan, which must
 * then be gone from the grid, the local repository and the server's list. Both tests call Sync
 * before opening any page, so the cache holds the records.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace DaldaNor.Tests
{
    public class DocumentPagesTests
    {
        /// <summary>
        /// Two plans, three quotes under two Type2 values, three procedures under two Type2 values,
        /// one report and the two usual users. The Type2 values are what the pages group by, so the
        /// tests expect one heading label per distinct value.
        /// </summary>
        static JsonObject Data()
        {
            return BackOffice.Data(
                plans: new JsonArray(BackOffice.Plan(1), BackOffice.Plan(2)),
                devis: new JsonArray(BackOffice.Document("devis", 1, "Toiture"), BackOffice.Document("devis", 2, "Toiture"), BackOffice.Document("devis", 3, "Fondation")),
                procedures: new JsonArray(BackOffice.Document("procedure", 1, "Sécurité"), BackOffice.Document("procedure", 2, "Sécurité"), BackOffice.Document("procedure", 3, "Entretien")),
                rapports: new JsonArray(BackOffice.Document("rapport", 1, "Mensuel")),
                usagers: BackOffice.TwoUsers());
        }

        [Fact]
        public void QuotesProceduresAndReportsAreGroupedByTypeAndOpenTheirPdf()
        {
            using (BackOffice server = new BackOffice(Data()))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                string screen = app.Do("tap Devis");
                // Rows follow their heading in record order: devis-1 and devis-2 share Toiture,
                // and devis-3 is alone under Fondation. [\s\S]* lets the pattern cross line
                // breaks.
                Assert.Matches(@"Toiture[\s\S]*devis description 1[\s\S]*devis-2\.pdf[\s\S]*Fondation[\s\S]*devis-3\.pdf", screen);
                // a quote not cached yet is downloaded first
                File.Delete(app.File("documents", "devis-3.pdf"));
                // The second argument makes Do poll the screen until the page count appears, since
                // the download runs over the network; BackOffice writes every document with two
                // pages.
                screen = app.Do("tap devis-3.pdf", "2 pages");
                Assert.Contains("=== devis-3.pdf (PDFsPage) ===", screen);
                Assert.Contains("2 pages", screen);
                Assert.True(File.Exists(app.File("documents", "devis-3.pdf")));
                // a quote the server can't give: the error is shown and nothing is cached
                File.Delete(Path.Combine(server.Dir, "documents", "devis-2.pdf"));
                File.Delete(app.File("documents", "devis-2.pdf"));
                app.Do("tap Devis");
                app.Do("tap devis-2.pdf");
                // The failure is read from the recorded status messages rather than the screen, by
                // polling for the 404 code.
                AppSession.WaitUntil(() => app.Statuses.Any(s => s.Contains("404")));
                // A failed download must leave no file behind in the cache.
                Assert.False(File.Exists(app.File("documents", "devis-2.pdf")));

                Assert.Matches(@"Sécurité[\s\S]*procedure-2\.pdf[\s\S]*Entretien[\s\S]*procedure-3\.pdf", app.Do("tap Procédures"));
                // a sync while the page is shown rebuilds it once
                JsonObject more = Data();
                ((JsonArray)more["Procedures"]).Add(BackOffice.Document("procedure", 4, "Entretien"));
                // The restarted server holds a fourth procedure under Entretien, which the app
                // does not hold until the sync.
                server.Restart(more);
                string procedures = app.SyncBy("tap Actualiser");
                // Exactly one Sécurité label shows that the sync rebuilt the shown page once
                // instead of adding its rows a second time.
                Assert.Single(Regex.Matches(procedures, "label: Sécurité"));
                Assert.Matches(@"Entretien[\s\S]*procedure-3\.pdf[\s\S]*procedure-4\.pdf", procedures);
                Assert.Contains("=== procedure-2.pdf (PDFsPage) ===", app.Do("tap procedure-2.pdf"));
                Assert.Matches(@"Mensuel[\s\S]*rapport-1\.pdf", app.Do("tap Rapports"));
                Assert.Contains("=== rapport-1.pdf (PDFsPage) ===", app.Do("tap rapport-1.pdf"));

                // server down: a quote that is not cached can't be shown
                server.Stop();
                // With the server stopped and the file gone from the cache, the app has nothing to
                // open and must show its unavailable-document message.
                File.Delete(app.File("documents", "devis-1.pdf"));
                app.Do("tap Devis");
                Assert.Contains(Resx.AppResource.strMsgServerUnavailableDocumentError, app.Do("tap devis-1.pdf", Resx.AppResource.strMsgServerUnavailableDocumentError));
            }
        }

        [Fact]
        public void ThePdfPagePrintsOpensListsProceduresAndAnAdminRemovesThePlan()
        {
            using (BackOffice server = new BackOffice(Data()))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                app.Do("tap Plans");
                Assert.Contains("=== plan-1.pdf (PDFsPage) ===", app.Do("tap plan-1.pdf"));

                app.Do("tap Imprimer");
                Assert.True(File.Exists(app.File("print", "plan-1.pdf")));
                Assert.Contains("plan-1.pdf", app.Do("tap Télécharger"));

                string popup = app.Do("tap Procédure");
                Assert.Matches(@"procedure-1\.pdf[\s\S]*procedure-2\.pdf[\s\S]*procedure-3\.pdf", popup);
                Assert.Contains("=== procedure-3.pdf (PDFsPage) ===", app.Do("tap procedure-3.pdf"));

                // Retirer: an administrator removes the shown plan from the map
                app.Login("admin@test.example", "admin123");
                app.Do("tap Plans");
                app.Do("tap plan-1.pdf");
                // back on the grid, which has lost that row alone
                string grid = app.Do("tap Retirer", "(PlansPage)");
                Assert.DoesNotContain("plan-1.pdf", grid);
                Assert.Contains("plan-2.pdf", grid);
                Assert.Single(App.planRepository.GetAllPlan());
                Assert.Single(server.Get("/NPlan/GetViewBorne?UpdateId=0"));
            }
        }
    }
}
