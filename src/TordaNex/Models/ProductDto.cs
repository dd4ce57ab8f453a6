/*
 * A request's product; ProductPrice is nullable, so it may be absent.
 */
namespace TordaNex.Models
{
    public class ProductDto
    {
        public int NumProduct { get; set; }
        public string ProductName { get; set; }
        public decimal? ProductPrice { get; set; }
        public bool EstEquivalent { get; set; }
    }
}
