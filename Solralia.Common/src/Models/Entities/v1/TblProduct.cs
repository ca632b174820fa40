/*
 * Maps a product row with the same four members as the v1 Product DTO: id, common name, parent
 * product id and item number.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class TblProduct
    {
        public Int32 ProductID { get; set; }
        public String CommonName { get; set; }
        public Int32 ParentProductID { get; set; }
        public String ItemNumber { get; set; }
    }
}
