/*
 * Stores a file's dependency on a component type as a comparator of at most 2 characters and a
 * version of at most 12 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v3;

public class FirmwareUpdateFileComponentDependencyModel
{
    public int Id { get; set; }
    public int ComponentTypeId { get; set; }

    [MaxLength(2)]
    public string Comparator { get; set; }

    [MaxLength(12)]
    public string VersionToCompare { get; set; }
}
