/*
 * One request as GetOrdonnances returns it: id, date, Statut, file name, comments and its
 * products; the status converters read Statut.
 */
using System;
using System.Collections.Generic;

namespace TordaNex.Models
{
    public class RequestLocationDto
    {
        public int Id { get; set; }
        public DateTime DateRequete { get; set; }
        public Statut Statut { get; set; }
        public string FileName { get; set; }
        public string Comments { get; set; }
        public List<ProductDto> Products { get; set; }
    }
}
