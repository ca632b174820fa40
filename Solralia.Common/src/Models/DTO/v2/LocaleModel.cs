/*
 * Holds a locale's id, with a description and a locale code that are both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class LocaleModel
{
    public int Id { get; set; }
    [Required]
    public string Description { get; set; }
    [Required]
    public string LocaleCode { get; set; }
}
