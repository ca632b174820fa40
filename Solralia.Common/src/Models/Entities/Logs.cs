#nullable disable

namespace Solralia.Common.Models.Entities;

/// <summary>
/// A logged event of one app, looked up by app name and time range.
/// </summary>
public partial class Logs
{
    public int Id { get; set; }
    public string AppName { get; set; }
    public DateTime Timestamp { get; set; }
    public string Message { get; set; }
}
