/*
 * Checks the plans grid: its header columns, a first page of twenty rows with Load more adding the
 * next twenty, filtering by author, opening a plan's PDF, and Actualiser picking up a plan added
 * on the server.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace DaldaNor.Tests
{
    public class PlansPageTests
    {
        /// <summary>
        /// Counts grid rows by a tap number followed by a plan-N.pdf cell, so header cells and
        /// other views are not counted.
        /// </summary>
        static int Rows(string screen)
        {
            return Regex.Matches(screen, @"tap: \d+\b[^|]*\| plan-\d+\.pdf").Count;
        }

        [Fact]
        public void TheGridShowsTwentyPlansLoadsMoreFiltersAndOpensAPlan()
        {
            // Every fifth plan gets the second author, so 45 plans give 9 of them, and 8 of those
            // (5 to 40) are among the 40 loaded rows.
            JsonArray plans = new JsonArray(Enumerable.Range(1, 45).Select(i => (JsonNode)BackOffice.Plan(i, i % 5 == 0 ? "Dupont" : "Tremblay")).ToArray());
            using (BackOffice server = new BackOffice(BackOffice.Data(plans: plans)))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                string screen = app.Do("tap Plans");
                Assert.Matches(@"#ID[\s\S]*Plan[\s\S]*Auteur[\s\S]*Date[\s\S]*Type[\s\S]*Commentaires", screen);
                Assert.Equal(20, Rows(screen));

                app.Do("tap Load more");
                // the next twenty, after the page's five-second pause
                AppSession.WaitUntil(() => Rows(app.Do("show")) == 40);

                // View 1 is the filter field; typing nothing after it brings back all 40 loaded
                // rows.
                screen = app.Do("type 1 Dupont");
                Assert.Equal(8, Rows(screen));
                Assert.DoesNotContain("Tremblay", screen);
                Assert.Equal(40, Rows(app.Do("type 1")));

                screen = app.Do("tap plan-7.pdf");
                Assert.Contains("=== plan-7.pdf (PDFsPage) ===", screen);
                Assert.Contains("2 pages", screen);
            }
        }

        [Fact]
        public void ActualiserSyncsAndTheGridShowsTheNewPlans()
        {
            using (BackOffice server = new BackOffice(BackOffice.Data(plans: new JsonArray(BackOffice.Plan(1), BackOffice.Plan(2)))))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                Assert.Equal(2, Rows(app.Do("tap Plans")));
                server.Restart(BackOffice.Data(plans: new JsonArray(BackOffice.Plan(1), BackOffice.Plan(2), BackOffice.Plan(3))));
                Assert.Equal(3, Rows(app.SyncBy("tap Actualiser")));
            }
        }
    }
}
