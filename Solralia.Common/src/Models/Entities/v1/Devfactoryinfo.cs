/*
 * Plain record of four strings for one serial; the production time is kept as text, not parsed.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v1;

public partial class Devfactoryinfo
{
    public string Serial { get; set; }
    public string Prodtime { get; set; }
    public string Package { get; set; }
    public string Case { get; set; }
}
