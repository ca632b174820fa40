/*
 * Named OS row used by user products as their registration OS and by app redirect URLs. Inside
 * this namespace the class name takes precedence over System.OperatingSystem.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class OperatingSystem
{
    public OperatingSystem()
    {
        UserProducts = new HashSet<UserProduct>();
        AppRedirectUrls = new HashSet<AppRedirectUrl>();
    }

    public int Id { get; set; }
    public string Name { get; set; }

    public virtual ICollection<UserProduct> UserProducts { get; set; }
    public virtual ICollection<AppRedirectUrl> AppRedirectUrls { get; set; }
}
