/*
 * Maps a locale id to its locale string and language name.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class TblLocale
    {
        public Int32 LocaleId { get; set; }
        public String Locale { get; set; }
        public String Language { get; set; }
    }
}
