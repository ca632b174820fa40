/*
 * Names a brand and points to its default locale by locale id.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class PacBrandModel
{
    public int Id { get; set; }

    [Required]
    public string Name { get; set; }

    [Required]
    public int DefaultLocaleId { get; set; }
}
