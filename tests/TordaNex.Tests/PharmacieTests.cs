/*
 * Checks the on-duty list and a pharmacy's detail page, with the phone at the position Session
 * gives it.
 */
using System.Linq;
using Xunit;
using static TordaNex.Tests.Session;

namespace TordaNex.Tests
{
    // The pharmacies on duty and a pharmacy's detail.
    public class PharmacieTests
    {
        /// <summary>
        /// Ends at the first tab's name, so any badge count that follows it is left out of the
        /// check.
        /// </summary>
        const string OnDuty = "[1] Pharmacie du Soleil Avenue Kennedy, Yaoundé\n[2] Pharmacie de la Cathédrale Rue Nachtigal, Yaoundé\n[3] Pharmacie Bastos Quartier Bastos, Yaoundé\n[4] Requêtes";

        [Fact]
        public void Pharmacies_on_duty_in_Yaounde_are_listed_and_kept_for_when_the_server_is_gone()
        {
            using var session = new Session();
            Assert.Contains("== NavigationPage/MainTabbedPage/NavigationPage/PharmacieGardePage: Pharmacies de garde ==\n" + OnDuty, session.Phone(Login.Append("tap 6").ToArray()));

            // With the server stopped, the restart still reaches the tabs, so the list must come
            // from what the first run saved.
            session.StopServer();
            Assert.Contains(OnDuty, LastScreen(session.Phone("tap 6")));
            Assert.Contains(OnDuty, LastScreen(session.Phone("offline", "tap 6")));
        }

        [Fact]
        public void Pharmacy_detail_shows_comments_when_there_are_some_the_distance_and_the_map()
        {
            using var session = new Session();
            var output = session.Phone(Login.Concat(new[] { "tap 6", "tap 1", "tap 1", "back", "tap 2" }).ToArray());

            // From the phone's 3.85,11.50 to 3.8667,11.5167 is about 0.0167° each way, some 1.85
            // km each way near the equator, which makes 2.62 km.
            Assert.Contains("Pharmacie du Soleil\nAvenue Kennedy, Yaoundé\nOuverte 24h/24\nVous êtes à 2.62km environ de cette pharmacie\n[1] (Localiser sur une carte)", output);
            Assert.Contains("[map] directions (Driving) to 3.8667,11.5167", output);
            Assert.Contains("Pharmacie de la Cathédrale\nRue Nachtigal, Yaoundé\nVous êtes à 2.16km environ", LastScreen(output));
        }
    }
}
