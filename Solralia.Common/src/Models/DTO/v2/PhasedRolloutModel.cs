/*
 * Links a product id to a firmware update id, with a firmware availability date, a Disabled flag
 * and a creation time.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class PhasedRolloutModel
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public int FirmwareUpdateId { get; set; }
    public DateTime FirmwareAvailableDate { get; set; }
    public bool Disabled { get; set; }
    public DateTime DateCreated { get; set; }
}
