/*
 * Named component kind shared by update files and file dependencies. The constructor starts both
 * inverse collections empty, so adding children never hits a null collection.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class FirmwareUpdateComponentType
{
    public FirmwareUpdateComponentType()
    {
        FirmwareUpdateFileComponentDependencies = new HashSet<FirmwareUpdateFileComponentDependency>();
        FirmwareUpdateFiles = new HashSet<FirmwareUpdateFile>();
    }

    public int Id { get; set; }
    public string Name { get; set; }

    public virtual ICollection<FirmwareUpdateFileComponentDependency> FirmwareUpdateFileComponentDependencies { get; set; }
    public virtual ICollection<FirmwareUpdateFile> FirmwareUpdateFiles { get; set; }
}
