/*
 * Holds an iOS app version string and its store URL string.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class Prodiosappversion
    {
        public String Version { get; set; }
        public String Storeurl { get; set; }
    }
}
