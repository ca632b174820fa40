/*
 * Identifies a product by integer ID, common name, item number and the integer ID of its parent
 * product.
 */
using System;

namespace Solralia.Common.Models.DTO.v1
{
    public class Product
    {
        public Int32 ID { get; set; }
        public String CommonName { get; set; }
        public Int32 ParentProductId { get; set; }
        public String ItemNumber { get; set; }
    }
}
