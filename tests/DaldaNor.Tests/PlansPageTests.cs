using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace DaldaNor.Tests
{
    public class PlansPageTests
    {
        static int Rows(string screen)
        {
            return Regex.Matches(screen, @"tap: \d+\b[^|]*\| plan-\d+\.pdf").Count;
        }

        [Fact]
        public void TheGridShowsTwentyPlansLoadsMoreFiltersAndOpensAPlan()
        {
            JsonArray plans = new JsonArray(Enumerable.Range(1, 25).Select(i => (JsonNode)BackOffice.Plan(i, i % 5 == 0 ? "Dupont" : "Tremblay")).ToArray());
            using (BackOffice server = new BackOffice(BackOffice.Data(plans: plans)))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                string screen = app.Do("tap Plans");
                Assert.Matches(@"#ID[\s\S]*Plan[\s\S]*Auteur[\s\S]*Date[\s\S]*Type[\s\S]*Commentaires", screen);
                Assert.Equal(20, Rows(screen));

                app.Do("tap Load more");
                Assert.Equal(25, Rows(app.Do("wait 6")));

                screen = app.Do("type 1 Dupont");
                Assert.Equal(5, Rows(screen));
                Assert.DoesNotContain("Tremblay", screen);
                Assert.Equal(25, Rows(app.Do("type 1")));

                screen = app.Do("tap plan-7.pdf");
                Assert.Contains("=== plan-7.pdf (PDFsPage) ===", screen);
                Assert.Contains("2 pages", screen);
            }
        }
    }
}
