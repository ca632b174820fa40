/*
 * Plain record pairing a serial number with a firmware string; neither is checked for null.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v1;

public partial class Devfactoryfirmware
{
    public string SerialNumber { get; set; }
    public string Firmware { get; set; }
}
