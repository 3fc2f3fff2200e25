/*
 * End-to-end tests start a BackOffice server seeded with two users and drive the app through an
 * AppSession using text commands. They check the screens the app returns and what the server ends
 * up storing. Each test must call Sync before Login. Passwords are checked by decrypting the
 * server's Hash field.
 */
using System.Linq;
using System.Text.Json.Nodes;
using DaldaNor.Helpers;
using Xunit;

namespace DaldaNor.Tests
{
    public class UsersTests
    {
        /// <summary>
        /// Asks the server for its user list with UpdateId=0 and returns the entry whose Email
        /// matches. Returns null when no entry matches, which the delete test relies on.
        /// </summary>
        static JsonNode OnServer(BackOffice server, string email)
        {
            return server.Get("/NUsager/GetUsagersBorne?UpdateId=0").FirstOrDefault(u => (string)u["Email"] == email);
        }

        [Fact]
        public void AUserChangesTheirPasswordInTheirProfileAndLogsInWithIt()
        {
            // The usings dispose the session first and then the server, in reverse order.
            using (BackOffice server = new BackOffice(BackOffice.Data(usagers: BackOffice.TwoUsers())))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                app.Login("user@test.example", "user123");
                app.Do("tap Plans");
                string profile = app.Do("tap Profil");
                Assert.Contains("UsagerItemPage", profile);
                Assert.Contains("\"Utilisateur\"", profile);
                // Field 3 is the password field, both on this profile page and on the new-user
                // form below.
                app.Do("type 3 nouveau1");
                Assert.Contains("PlansPage", app.Do("tap Enregistrer", "PlansPage"));
                // The decrypted hash has the form "password;0", so the new password has reached
                // the server.
                Assert.Equal("nouveau1;0", MyEncryption.DecryptHash((string)OnServer(server, "user@test.example")["Hash"]));

                app.Do("tap Déconnexion");
                // The old password must now fail with the localized authentication error.
                Assert.Contains(Resx.AppResource.strMsgAuthenticationError, app.Login("user@test.example", "user123"));
                Assert.DoesNotContain("LoginPage", app.Login("user@test.example", "nouveau1"));
            }
        }

        [Fact]
        public void AnAdminAddsAUserWhoLogsInThenDeletesThem()
        {
            using (BackOffice server = new BackOffice(BackOffice.Data(usagers: BackOffice.TwoUsers())))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                app.Login("admin@test.example", "admin123");
                // Gestion swaps the menu's middle list for the management items
                app.Do("tap Gestion");
                Assert.Contains("Visualiser", app.Do("menu"));
                string users = app.Do("tap \"fas-users | Utilisateurs\"");
                // [\s\S]* lets the match span line breaks, and it requires the Admin row to come
                // before the Utilisateur row.
                Assert.Matches(@"UsagersPage[\s\S]*Admin \| admin@test\.example[\s\S]*Utilisateur \| user@test\.example", users);

                app.Do("tap Ajouter");
                app.Do("type 1 Paul");
                app.Do("type 2 paul@test.example");
                app.Do("type 3 paul123");
                Assert.Contains("Paul | paul@test.example", app.Do("tap Enregistrer", "UsagersPage"));
                Assert.Equal("paul123;0", MyEncryption.DecryptHash((string)OnServer(server, "paul@test.example")["Hash"]));

                app.Do("tap Déconnexion");
                Assert.DoesNotContain("LoginPage", app.Login("paul@test.example", "paul123"));
                app.Do("tap Déconnexion");
                app.Login("admin@test.example", "admin123");
                app.Do("tap Plans");
                app.Do("tap Utilisateurs");
                Assert.Contains("UsagerItemPage", app.Do("tap \"Paul | paul@test.example\""));
                // The deletion is checked in three places: the user list on screen, the app's
                // local repository and the server's user list.
                Assert.DoesNotContain("paul@test.example", app.Do("tap Supprimer", "UsagersPage"));
                Assert.Null(App.planRepository.GetUsager("paul@test.example"));
                Assert.Null(OnServer(server, "paul@test.example"));
            }
        }
    }
}
