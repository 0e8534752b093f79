/*
 * A product with a required id, optional descriptive fields, and lists of nodes and variants.
 * DataType marks AssemblyDate as a date-time for annotation consumers but does not check it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    public class Product
    {
        [Required]
        public ProductId ProductId { get; set; }
        public string RegistrationNumber { get; set; }
        public string ModelId { get; set; }
        public string CompanyCode { get; set; }
        [DataType(DataType.DateTime)]
        public DateTime? AssemblyDate { get; set; }
        public List<Node> Nodes { get; set; }
        public List<Variant> Variants { get; set; }
    }
}
