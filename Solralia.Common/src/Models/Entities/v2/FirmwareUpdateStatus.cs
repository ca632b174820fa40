/*
 * A lookup row pairing an integer Id with a Name.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class FirmwareUpdateStatus
{
    public int Id { get; set; }
    public string Name { get; set; }
}
