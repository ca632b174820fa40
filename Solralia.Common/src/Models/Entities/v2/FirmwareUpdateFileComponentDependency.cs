/*
 * One version condition that a file places on a component type. Comparator and VersionToCompare
 * are free strings, and the owning file id is nullable, so a dependency row can exist unattached.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class FirmwareUpdateFileComponentDependency
{
    public int Id { get; set; }
    public int ComponentTypeId { get; set; }
    public string Comparator { get; set; }
    public string VersionToCompare { get; set; }
    public int? FirmwareUpdateFileId { get; set; }

    public virtual FirmwareUpdateComponentType ComponentType { get; set; }
    public virtual FirmwareUpdateFile FirmwareUpdateFile { get; set; }
}
