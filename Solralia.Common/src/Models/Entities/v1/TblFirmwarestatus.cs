/*
 * Maps a firmware status id to its status name.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class TblFirmwarestatus
    {
        public Int32 StatusID { get; set; }
        public String Status { get; set; }
    }
}
