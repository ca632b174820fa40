/*
 * Plain lookup pair of an error code string and its description.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v1;

public partial class Deviceupdateerrorcodes
{
    public string ErrorCode { get; set; }
    public string Description { get; set; }
}
