/*
 * Logs in through the menu's Connexion page against BackOffice's two users. A wrong password or an
 * unknown email must give the authentication error and leave the app logged out. An administrator
 * gets the management menu and extra toolbar items, and Déconnexion goes back to Plans logged out.
 * The second test signs up a new user, whose record must then be on the server, logs in with
 * auto-connect on, and starts a new session on the same data folder to find it still logged in.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace DaldaNor.Tests
{
    public class LoginTests
    {
        [Fact]
        public void AnAdminLogsInAndOutAndAWrongPasswordOrEmailIsRefused()
        {
            using (BackOffice server = new BackOffice(BackOffice.Data(usagers: BackOffice.TwoUsers())))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                // The administrator's email with the plain user's password: a login needs both to
                // match the same record.
                Assert.Contains(Resx.AppResource.strMsgAuthenticationError, app.Login("admin@test.example", "user123"));
                Assert.Contains(Resx.AppResource.strMsgAuthenticationError, app.Login("nobody@test.example", "admin123"));
                Assert.False(App.IsLoggedIn);

                Assert.DoesNotContain("LoginPage", app.Login("admin@test.example", "admin123"));
                Assert.Contains("Bienvenue Admin", app.Statuses);
                string menu = app.Do("menu");
                Assert.Matches(@"Gestion[\s\S]*Déconnexion", menu);
                // The green wifi icon on Paramètres is expected once the sync has reached the
                // server.
                Assert.Contains("Paramètres | fas-wifi {Green}", menu);
                string plans = app.Do("tap Plans");
                Assert.Contains("Profil", plans);
                Assert.Contains("Utilisateurs", plans);

                Assert.Contains("=== Plans (PlansPage) ===", app.Do("tap Déconnexion"));
                menu = app.Do("menu");
                Assert.Contains("Connexion", menu);
                Assert.DoesNotContain("Gestion", menu);
                Assert.False(App.IsLoggedIn);
            }
        }

        [Fact]
        public void ASignedUpUserLogsInAndAutoConnectLogsThemInAtTheNextStart()
        {
            using (BackOffice server = new BackOffice(BackOffice.Data(usagers: BackOffice.TwoUsers())))
            using (AppSession app = new AppSession(server.Address))
            {
                app.Sync();
                app.Do("tap Connexion");
                Assert.Contains("=== Inscription (SignupPage) ===", app.Do("tap Inscription"));
                app.Do("type Nom Nouveau");
                app.Do("type Courriel nouveau@test.example");
                app.Do("type \"Mot de passe\" secret1");
                Assert.Contains("LoginPage", app.Do("tap Inscription", "LoginPage"));
                Assert.Contains(server.Get("/NUsager/GetUsagersBorne?UpdateId=0"), u => (string)u["Email"] == "nouveau@test.example");

                app.Do("type Courriel nouveau@test.example");
                app.Do("type \"Mot de passe\" secret1");
                // View 4 is the auto-connect switch checked by the new session below.
                app.Do("toggle 4");
                app.Do("tap Connexion");
                Assert.Contains("Bienvenue Nouveau", app.Statuses);

                // Same data folder, new start: App.IsLoggedIn must be true without any Login call.
                using (AppSession again = new AppSession(server.Address, app.Data))
                {
                    Assert.True(App.IsLoggedIn);
                    Assert.Contains("Déconnexion", again.Do("menu"));
                }
            }
        }
    }
}
