/*
 * Checks the level entries of the menu. Levels are ordered by the DisplayOrder in their
 * Properties, a Display of "0" keeps one out, and a level added later with a lower order moves in
 * front after a sync. Tapping an entry opens its map page from the cached Code.jpg, Télécharger
 * fetches it again, and with the server stopped an uncached map shows the image error.
 */
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace DaldaNor.Tests
{
    public class LevelsTests
    {
        [Fact]
        public void TheMenuListsShownLevelsByDisplayOrderAndOpensTheirMap()
        {
            // Display orders 2, 1 and 3: B comes before A, and C is left out by its Display of
            // "0".
            JsonArray levels = new JsonArray(BackOffice.Niveau(1, "A", "2"), BackOffice.Niveau(2, "B", "1"), BackOffice.Niveau(3, "C", "3", "0"));
            // A JsonNode can have only one parent, so the first server gets a clone and levels
            // itself stays free to go into the data of the later restart.
            using (BackOffice server = new BackOffice(BackOffice.Data(niveaux: (JsonArray)levels.DeepClone())))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                string menu = app.Do("menu");
                Assert.Matches(@"\| B\n.*\| A\n", menu);
                Assert.DoesNotContain("| C\n", menu);

                // a later level that sorts before those already shown
                levels.Add(BackOffice.Niveau(4, "D", "0"));
                server.Restart(BackOffice.Data(niveaux: levels));
                app.Sync();
                Assert.Matches(@"\| D\n.*\| B\n.*\| A\n", app.Do("menu"));

                string map = app.Do("tap \"fas-map-marked-alt | B\"", "MapPage");
                Assert.Contains("=== B (MapPage) ===", map);
                Assert.Contains(Path.Combine("cartes", "B.jpg"), map);

                // Télécharger fetches the map again
                File.Delete(app.File("cartes", "B.jpg"));
                app.Do("tap Télécharger");
                AppSession.WaitUntil(() => File.Exists(app.File("cartes", "B.jpg")));

                server.Stop();
                File.Delete(app.File("cartes", "A.jpg"));
                Assert.Contains(Resx.AppResource.strMsgServerUnavailableImageError, app.Do("tap \"fas-map-marked-alt | A\"", Resx.AppResource.strMsgServerUnavailableImageError));
            }
        }
    }
}
