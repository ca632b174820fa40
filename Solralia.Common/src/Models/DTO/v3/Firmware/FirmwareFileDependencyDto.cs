/*
 * States a dependency as a component name, a comparator and the version string to compare against.
 */
namespace Solralia.Common.Models.DTO.v3.Firmware;
public class FirmwareFileDependencyDto
{
    public string Component { get; set; }
    public string Comparator { get; set; }
    public String VersionToCompare { get; set; }
}
