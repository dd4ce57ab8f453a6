/*
 * An empty model type; it declares no properties.
 */
namespace TordaNex.Models
{
    public class TypeAbonnementDto
    {
    }
}
