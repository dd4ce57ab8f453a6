/*
 * A request's status; the converters single out NOUVELLE (0) and treat every other value alike.
 */
namespace TordaNex.Models
{
    public enum Statut
    {
        NOUVELLE = 0,
        TRAITEE = 1
    }
}
