using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TordaNex.Helpers
{
    public static class Utils
    {
        // The phone's position, to find the pharmacies nearest to the client.
        public static async Task<Location> getLocation()
        {
            return await Geolocation.GetLocationAsync();
        }
    }
}
