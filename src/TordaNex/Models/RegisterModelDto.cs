/*
 * A model that carries only a username.
 */
namespace TordaNex.Models
{
    public class RegisterModelDto
    {
        public string Username { get; set; }
    }
}
