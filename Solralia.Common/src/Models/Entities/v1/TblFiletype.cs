/*
 * Maps a file type id to its file type name.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class TblFiletype
    {
        public Int32 FileTypeID { get; set; }
        public String FileType { get; set; }
    }
}
