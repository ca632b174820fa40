/*
 * Locale lookup row referenced by release notes, by user products as their purchase locale, and by
 * users. All three inverse collections start empty.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class Locale
{
    public Locale()
    {
        FirmwareReleaseNotes = new HashSet<FirmwareReleaseNote>();
        UserProducts = new HashSet<UserProduct>();
        Users = new HashSet<User>();
    }

    public int Id { get; set; }
    public string Description { get; set; }
    public string LocaleCode { get; set; }

    public virtual ICollection<FirmwareReleaseNote> FirmwareReleaseNotes { get; set; }
    public virtual ICollection<UserProduct> UserProducts { get; set; }
    public virtual ICollection<User> Users { get; set; }
}
