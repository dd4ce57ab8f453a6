/*
 * The user that Login and RefreshToken return, with its token, and the payload LoginEvent carries
 * to ProfilePageViewModel.
 */
namespace TordaNex.Models
{
    public class User
    {
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string NumeroTel { get; set; }
        public string token { get; set; }
        public bool IsValid { get; set; }
    }
}
