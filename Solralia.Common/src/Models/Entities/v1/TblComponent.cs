/*
 * Maps a component id to its component name.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class TblComponent
    {
        public Int32 ComponentID { get; set; }
        public String ComponentName { get; set; }
    }
}
