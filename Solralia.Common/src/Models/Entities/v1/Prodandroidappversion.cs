/*
 * Holds an Android app version string and its store URL string.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class Prodandroidappversion
    {
        public String Version { get; set; }
        public String Storeurl { get; set; }
    }
}
