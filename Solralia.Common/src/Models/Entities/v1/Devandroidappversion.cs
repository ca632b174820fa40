/*
 * Plain record pairing a version string with a store URL, with nullable warnings disabled.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v1;

public partial class Devandroidappversion
{
    public string Version { get; set; }
    public string Storeurl { get; set; }
}
