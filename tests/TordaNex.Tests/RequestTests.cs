/*
 * Drives the requests tab while Actions in the script talk to the server between the phone's input
 * lines, to answer or post requests and to stop or start the server; Requests() then reads back
 * what the server stored. The fresh data has four requests for pharma1, two of them still new,
 * hence the count of 2.
 */
using System;
using System.Linq;
using Xunit;
using static TordaNex.Tests.Session;

namespace TordaNex.Tests
{
    // The requests tab, live requests, the notification, answering, the prescription image.
    public class RequestTests
    {
        /// <summary>
        /// Posted to the server, which adds it with the next id and status 0 and announces it to
        /// every hub client.
        /// </summary>
        const string NewRequest = "{\"pharmacien\":\"pharma1\",\"comments\":\"7\"}";

        static object[] Commands(params object[] commands) => Login.Concat(commands).ToArray();

        [Fact]
        public void Requests_are_grouped_by_day_new_ones_bold_and_counted_then_refreshed_on_a_pull()
        {
            using var session = new Session();
            var output = session.Phone(Login);

            Assert.Contains("[badge] 2\n[sound]", output);
            // Each "-- ... --" line opens a day's group: four requests in three groups, with new
            // ones bold and marked Nouvelle and answered ones marked Traitée.
            Assert.Contains(" --\n[1] Heure : 08:30 Traitée\n-- ", LastScreen(output));
            Assert.Contains(" --\n[2] **Heure : 10:15** **Nouvelle**\n-- ", LastScreen(output));
            Assert.Contains(" --\n[3] **Heure : 09:05** **Nouvelle**\n[4] Heure : 16:40 Traitée\n[5] *Requêtes (2)", LastScreen(output));

            // Answers request 3 with a token of the test's own. The server finds RequestLocationId
            // whatever its case, and after the refresh one new request is left.
            Action answerElsewhere = () => session.Post("/api/ResponseLocations", "{\"RequestLocationId\":3}", (string)session.Post("/api/Account/token", "{\"Username\":\"pharma1\",\"Password\":\"1234\"}")["token"]);
            Assert.Contains("[5] *Requêtes (1)", LastScreen(session.Phone(answerElsewhere, "refresh")));
        }

        [Fact]
        public void Requests_come_from_the_cache_when_the_server_is_down()
        {
            using var session = new Session();
            session.Phone(Login);
            session.StopServer();
            // The restart with the server down warns about the connection but still lists the
            // requests saved by the first run.
            var output = session.Phone();

            Assert.Contains("[toast] Vérifiez votre connection internet", output);
            Assert.Contains("[2] **Heure : 10:15** **Nouvelle**", LastScreen(output));
        }

        [Fact]
        public void A_posted_request_is_notified_with_the_new_count_and_listed_without_a_command()
        {
            using var session = new Session();
            // The post happens while the phone waits for its next line, and the hub's announcement
            // reaches the phone during wait 3, with no tap.
            var output = session.Phone(Commands((Action)(() => session.Post("/api/RequestLocations", NewRequest)), "wait 3"));

            Assert.Contains("[notification] TordaNex: Vous avez 3 demande(s) de produits\n[sound]", output);
            Assert.Contains("**Nouvelle**\n[6] *Requêtes (3)", LastScreen(output));
        }

        [Fact]
        public void Live_requests_come_again_once_the_server_is_back_after_a_failed_reconnection()
        {
            using var session = new Session();
            // StartServer binds the same address again but reloads data.json; the notification
            // shows that the phone's hub connection came back.
            var output = session.Phone(Commands((Action)session.StopServer, "wait 6", (Action)session.StartServer, "wait 6", (Action)(() => session.Post("/api/RequestLocations", NewRequest)), "wait 3"));

            Assert.Contains("[notification] TordaNex: Vous avez", output);
        }

        [Fact]
        public void Tapping_the_notification_opens_the_main_tabs()
        {
            using var session = new Session();
            // Tap 7 first leaves for the profile, so landing on the requests tab can only come
            // from tapping the notification.
            var output = session.Phone(Commands("tap 7", (Action)(() => session.Post("/api/RequestLocations", NewRequest)), "wait 3", "notification"));

            Assert.StartsWith("== NavigationPage/MainTabbedPage/NavigationPage/LastRequestPage", LastScreen(output));
            Assert.Contains("[6] *Requêtes (3)  [7] Pharm. Garde  [8] Profil", LastScreen(output));
        }

        [Fact]
        public void Answering_sends_the_edited_products_and_the_position_then_lowers_the_badge()
        {
            using var session = new Session();
            var output = session.Phone(Commands("tap 2", "tap 6", "tap 7", "type 8 Zinc 10mg", "type 9 750", "tap 10", "tap 14"));

            Assert.Contains("[2] [3] |Amoxicilline 500mg| [4] |(Prix)| Équivalent [5] [ ] [6] (X)\n[7] [8] |Doliprane 1000mg| [9] |1500|", output);
            // Each product row has five targets. After the (X) at [6] removes Amoxicilline, the
            // row the test fills in takes [7] to [11], with its Équivalent box at [10].
            Assert.Contains("[7] [8] |Zinc 10mg| [9] |750| Équivalent [10] [x] [11] (X)", output);
            Assert.Contains("[5] *Requêtes (1)", LastScreen(output));
            var answer = session.Requests().Single(r => (int)r["id"] == 2);
            Assert.Equal(1, (int)answer["statut"]);
            // 3.85 is the latitude Session gives the phone; the keys keep the app's own case
            // because the server stores the body as posted.
            Assert.Equal(3.85, (double)answer["response"]["Latitude"]);
            var products = answer["response"]["Products"].AsArray().Select(p => $"{p["ProductName"]} {p["ProductPrice"]} {p["EstEquivalent"]}");
            Assert.Equal(new[] { "Doliprane 1000mg 1500.0 false", "Zinc 10mg 750.0 true" }, products);
        }

        [Fact]
        public void A_request_without_products_lists_its_ids_and_once_declined_offers_no_answer()
        {
            using var session = new Session();
            var output = session.Phone(Commands("tap 3", "tap 20", "tap 3"));

            Assert.Contains("|Produit12| [4] |(Prix)|", output);
            Assert.Contains("|Produit34|", output);
            Assert.Contains("|Produit56|", output);
            Assert.DoesNotContain("|Produit|", output);
            Assert.Contains("[19] (Envoyer la réponse)\n[20] (Décliner)", output);
            Assert.DoesNotContain("(Décliner)", LastScreen(output));
            var declined = session.Requests().Single(r => (int)r["id"] == 3)["response"];
            Assert.False((bool)declined["EstDisponible"]);
            // The decline is stored as it was posted, with no products.
            Assert.Null(declined["Products"]);
        }

        [Fact]
        public void The_prescription_opens_in_the_viewer_and_a_pinch_zooms_it()
        {
            using var session = new Session();
            var output = session.Phone(Commands("tap 2", "tap 1", "pinch 1 2"));

            Assert.StartsWith($"== NavigationPage/MainTabbedPage/NavigationPage/ImageViewerPage: Aperçu Image ==\n[1] [image {session.Url}/uploads/ordonnance1.png] x2.00", LastScreen(output));
        }
    }
}
