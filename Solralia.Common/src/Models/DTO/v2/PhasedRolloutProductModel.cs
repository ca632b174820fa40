/*
 * Assigns one user product to a phased rollout by id, with its own availability date, an
 * UpdateRequestedByDevice flag and a creation time.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class PhasedRolloutProductModel
{
    public int Id { get; set; }
    public int PhasedRolloutId { get; set; }
    public int UserProductId { get; set; }
    public bool UpdateRequestedByDevice { get; set; }
    public DateTimeOffset AvailableDate { get; set; }
    public DateTime DateCreated { get; set; }
}
