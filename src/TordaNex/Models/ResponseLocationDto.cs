/*
 * The answer to the request numbered RequestLocationId: its two flags, the pharmacy's position and
 * the products. A declined answer has EstDisponible false and Products null.
 */
using System.Collections.Generic;

namespace TordaNex.Models
{
    public class ResponseLocationDto
    {
        public int Id { get; set; }
        public int RequestLocationId { get; set; }
        public bool EstTotal { get; set; }
        public bool EstDisponible { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public List<ProductDto> Products { get; set; }
    }
}
