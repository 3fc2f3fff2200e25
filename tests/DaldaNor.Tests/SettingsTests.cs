/*
 * Checks the settings page. A server address is saved only after Tester succeeds, and saving a
 * good one syncs from it. Language, floating menu and map icon size persist and reload in English,
 * also in a new session on the same data. Réinitialiser empties the cache until the next sync, the
 * log page shows and clears errors, and the privacy policy opens as a one-page PDF.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DaldaNor.Helpers;
using Xunit;

namespace DaldaNor.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Two plans, one level and the two usual users, so the sync that follows saving can be
        /// checked by its plan count.
        /// </summary>
        static JsonObject Data()
        {
            return BackOffice.Data(plans: new JsonArray(BackOffice.Plan(1), BackOffice.Plan(2)), niveaux: new JsonArray(BackOffice.Niveau(1, "RDC", "1")), usagers: BackOffice.TwoUsers());
        }

        /// <summary>
        /// The number of the view shown just after the label with that text.
        /// </summary>
        static string After(string screen, string label)
        {
            // Reads the number before the '.' on the line after the label; for example, a "label:
            // Menu flottant" line followed by "  7. switch: on" gives "7".
            return Regex.Match(screen, @"label: " + Regex.Escape(label) + @"\n\s*(\d+)\.").Groups[1].Value;
        }

        [Fact]
        public void OnlyAServerAddressThatPassesItsTestIsSavedAndTheAppSyncsFromIt()
        {
            using (BackOffice server = new BackOffice(Data()))
            using (AppSession app = new AppSession())
            {
                app.Do("tap Paramètres");
                app.Do("wait 5");
                // View 2 is the server address field.
                app.Do("type 2 127.0.0.1:1");
                Assert.Contains(Resx.AppResource.strValidationFailed, app.Do("tap Tester", Resx.AppResource.strValidationFailed));
                app.Do("tap Enregistrer", "(PageOne)");
                Assert.Equal("", Settings.ServerURL);

                app.Do("tap Paramètres");
                app.Do("wait 5");
                app.Do("type 2 " + server.Address);
                // Tester works over the network, so the screen is polled until the success text
                // appears.
                string screen = app.Do("tap Tester", Resx.AppResource.strValidationSuccessfull);
                Assert.Matches(@"fas-check \{Green\}\n.*" + Resx.AppResource.strValidationSuccessfull, screen);
                Assert.Contains("switch: off", screen);
                app.SyncBy("tap Enregistrer");
                Assert.Equal(server.Address, Settings.ServerURL);
                Assert.Equal(2, App.planRepository.GetAllPlan().Count);
            }
        }

        [Fact]
        public void LanguageMenuStyleAndMapIconSizeAreKeptAndShownAgain()
        {
            using (AppSession app = new AppSession())
            {
                string screen = app.Do("tap Paramètres");
                Assert.Contains(Assembly.GetEntryAssembly().GetName().Version.ToString(), screen);
                app.Do("wait 5");
                app.Do("pick Français English");
                // The switch's view number is read from the screen rather than written as a
                // constant.
                app.Do("toggle " + After(screen, "Menu flottant"));
                app.Do("pick Moyen Grand");
                app.Do("tap Enregistrer", "(PageOne)");

                // In this session the menu entries keep their French names, while the settings
                // page reloads in English.
                screen = app.Do("tap \"fas-cogs | Paramètres\"");
                Assert.Contains("[t1] Save", screen);
                Assert.Contains("label: Server address", screen);
                // The floating menu switch, toggled once, must read back as off.
                Assert.Equal("switch: off", Regex.Match(screen, @"label: Floating menu\n\s*\d+\. (switch: \w+)").Groups[1].Value);
                Assert.Contains("picker: Large", screen);
                Assert.Contains("=== Plans (PlansPage) ===", app.Do("tap \"fas-map | Plans\""));

                // A null address leaves Settings.ServerURL untouched, and the same data folder
                // carries the saved language into the new start, whose menu is in English.
                using (AppSession again = new AppSession(null, app.Data))
                {
                    Assert.Matches(@"Quotes[\s\S]*Sign in[\s\S]*Settings", again.Do("menu"));
                }
            }
        }

        [Fact]
        public void ResetClearsTheCacheLogsAreShownAndEmptiedAndThePrivatePolicyOpens()
        {
            using (BackOffice server = new BackOffice(Data()))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                app.Do("tap Paramètres");
                // Reset empties the plan table and the documents folder; the Sync after it fills
                // both again.
                app.Do("tap Réinitialiser");
                Assert.Empty(App.planRepository.GetAllPlan());
                Assert.Empty(Directory.GetFiles(app.File("documents")));
                app.Sync();
                Assert.Equal(2, App.planRepository.GetAllPlan().Count);

                // SetStatusMessage with the error flag shows the text in red and leads to log.txt
                // being written, which is polled for.
                app.Ui(() => { App.masterPage.SetStatusMessage("Erreur de test", true, new InvalidOperationException("boom")); return 0; });
                AppSession.WaitUntil(() => File.Exists(app.File("log.txt")));
                Assert.Contains("label: Erreur de test {Red}", app.Do("show"));
                Assert.Contains("Erreur de test", app.Do("tap \"Voir le journal\""));
                app.Do("back");
                app.Do("tap \"Vider le journal\"");
                Assert.Contains(Resx.AppResource.strNoLogs, app.Do("tap \"Voir le journal\""));
                app.Do("back");

                // Waits for "1 page", the count of the one-page policy file that BackOffice
                // writes.
                string policy = app.Do("tap \"Politique de confidentialité\"", "1 page");
                Assert.Contains("=== politique.pdf (PDFsPage) ===", policy);
                Assert.Contains("1 page", policy);
            }
        }
    }
}
