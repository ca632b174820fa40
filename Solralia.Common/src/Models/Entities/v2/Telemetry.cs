/*
 * Raw payload string for one user product. DateModified is non-nullable, so it holds
 * DateTimeOffset.MinValue unless it is set.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class Telemetry
{
    public int Id { get; set; }
    public int UserProductId { get; set; }
    
    public string Payload { get; set; }

    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset DateModified { get; set; }

    public virtual UserProduct UserProduct { get; set; }
}
