namespace TordaNex.Models
{
    // A line of the answer as the pharmacist edits it.
    public class Product : ProductDto
    {
    }
}
