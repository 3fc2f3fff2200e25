/*
 * Checks the start of the app. A database left with only the Plans table gets the other tables
 * added. The menu lists its entries with a red indicator when no server is set. Paramètres opens
 * and back closes it, and Quitter marks the host as quitting. Another test shows that a stored
 * language that is no culture name still lets the app start.
 */
using System;
using System.IO;
using SQLite;
using Xunit;

namespace DaldaNor.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheHeadStartsTheAppWithItsMenuSettingsAndQuit()
        {
            // the cache of an older version, which had the plans alone
            string data = Path.Combine(Path.GetTempPath(), "daldanor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            using (SQLiteConnection older = new SQLiteConnection(Path.Combine(data, "plansdb.db3")))
                older.Execute("CREATE TABLE Plans (PlanId integer primary key not null)");
            using (AppSession app = new AppSession(data: data))
            {
                // Each table is looked up on the repository's own connection, over the older file.
                foreach (string table in new[] { "Devis", "Chantiers", "TypeChantiers", "SousTypeChantiers" })
                    Assert.True(PlanRepository.TableExists(table, App.planRepository.Conn), table);

                string menu = app.Do("menu");
                // The red tower icon on Paramètres: this session is given no server address.
                Assert.Matches(@"Devis[\s\S]*Procédures[\s\S]*Rapports[\s\S]*Plans[\s\S]*Connexion[\s\S]*Paramètres \| fas-broadcast-tower \{Red\}[\s\S]*Quitter", menu);

                string settings = app.Do("tap Paramètres");
                Assert.Contains("=== Paramètres (ConfsPage)", settings);
                Assert.Contains("Enregistrer", settings);
                Assert.Contains("Actualiser", settings);
                Assert.DoesNotContain("ConfsPage", app.Do("back"));

                app.Do("tap Quitter");
                Assert.True(app.Host.Quitting);
            }
        }

        [Fact]
        public void AStoredLanguageThatIsNoCultureDoesNotCrashTheStart()
        {
            string data = Path.Combine(Path.GetTempPath(), "daldanor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "settings.json"), "{\"Language\": \"zz!!\"}");
            // as in a new process: the menu page is not built yet
            App.masterPage = null;
            // The test passes when neither the constructor nor Dispose throws.
            using (new AppSession(data: data))
            {
            }
        }
    }
}
