/*
 * Scripts the phone through login, restart and logout and checks the screens, alerts and toasts it
 * prints. Each test gets a fresh Session, and calling Phone again on the same Session restarts the
 * app with what the earlier run saved.
 */
using System.Linq;
using Xunit;
using static TordaNex.Tests.Session;

namespace TordaNex.Tests
{
    // The start, login, the profile and logout.
    public class AccountTests
    {
        [Fact]
        public void Start_shows_login_without_a_session_and_the_tabs_with_a_saved_one()
        {
            using var session = new Session();
            var first = session.Phone(Login);

            // The login lines refer to these targets: the username entry [1], the password entry
            // [2] and Connexion [3].
            Assert.StartsWith("== NavigationPage/LoginPage: EVMETIA ==\n[image logo.png]\nLogin\n[1] ||\nMot de passe\n[2] ||\n[3] (Connexion)", first);
            // An empty script only restarts the app, which now opens on the requests tab instead
            // of the login page.
            var restarted = LastScreen(session.Phone());
            Assert.StartsWith("== NavigationPage/MainTabbedPage/NavigationPage/LastRequestPage: Requêtes clients ==", restarted);
            Assert.EndsWith("[5] *Requêtes (2)  [6] Pharm. Garde  [7] Profil\n", restarted);
        }

        [Fact]
        public void Login_alerts_on_a_wrong_pin_then_opens_the_tabs_with_the_right_one()
        {
            using var session = new Session();
            // The first tap 3 sends the wrong pin 0000 and gets the alert; the second, after
            // retyping, reaches the tabs.
            var output = session.Phone("type 1 pharma1", "type 2 0000", "tap 3", "type 2 123456", "tap 3");

            Assert.Contains("[alert] Login Error: Utilisateur ou mot de passe incorect! [Okay]", output);
            Assert.Contains("[2] |****|", output);
            Assert.StartsWith("== NavigationPage/MainTabbedPage/", LastScreen(output));
        }

        [Fact]
        public void Login_without_a_server_says_so_and_stays_on_login()
        {
            using var session = new Session();
            session.StopServer();
            var output = session.Phone(Login);

            Assert.Contains("[toast] Vérifiez votre connection internet", output);
            Assert.StartsWith("== NavigationPage/LoginPage", LastScreen(output));
        }

        [Fact]
        public void Profile_shows_the_pharmacist_and_logout_returns_to_login_for_good()
        {
            using var session = new Session();
            // On the requests tab the tabs are numbered [5] to [7], so tap 7 opens the profile,
            // where Déconnexion is [1].
            var output = session.Phone(Login.Append("tap 7").Append("tap 1").ToArray());

            Assert.Contains("Login pharma1 [image user_image]\nNoms MBALLA\nPrénoms Jean\nEmail jean.mballa@pharmacie.example\nTéléphone +237 690 00 00 01\n[1] Déconnexion", output);
            Assert.StartsWith("== NavigationPage/LoginPage", LastScreen(output));
            // The restart lands on login, which shows that logging out cleared the saved session.
            Assert.StartsWith("== NavigationPage/LoginPage", LastScreen(session.Phone()));
        }
    }
}
