/*
 * A pharmacy's name, address, optional comments and its position as latitude and longitude.
 */
namespace TordaNex.Models
{
    public class Pharmacie
    {
        public string Designation { get; set; }
        public string Adresse { get; set; }
        public string Comments { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
