/*
 * Names a firmware update component; Name is required under data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class FirmwareUpdateComponentModel
{
    public int Id { get; set; }

    [Required]
    public string Name { get; set; }
}
