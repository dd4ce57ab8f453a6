/*
 * The app's server calls: Login and RefreshToken yield a User, GetOrdonnances the requests,
 * GetPharmacieGarde the pharmacies for a town, PostResponse a bool, and ConnectToHub joins the
 * hub.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TordaNex.Models;

namespace TordaNex.Services
{
    public interface IEvmetiaRestService
    {
        Task<User> Login(LoginDto item);
        Task<User> RefreshToken();
        Task<List<RequestLocationDto>> GetOrdonnances();
        Task<List<Pharmacie>> GetPharmacieGarde(string ville);
        Task<bool> PostResponse(ResponseLocationDto ord);
        Task ConnectToHub();
    }
}
