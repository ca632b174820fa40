/*
 * File type lookup with an extension and a name; the constructor starts its file collection empty
 * so callers can add without null checks.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class FirmwareUpdateFileType
{
    public FirmwareUpdateFileType()
    {
        FirmwareUpdateFiles = new HashSet<FirmwareUpdateFile>();
    }

    public int Id { get; set; }
    public string Extension { get; set; }
    public string Name { get; set; }

    public virtual ICollection<FirmwareUpdateFile> FirmwareUpdateFiles { get; set; }
}
