/*
 * Username and password; the server stub checks the password against the pin.
 */
namespace TordaNex.Models
{
    public class LoginDto
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
