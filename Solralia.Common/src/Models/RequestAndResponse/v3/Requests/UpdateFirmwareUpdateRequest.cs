/*
 * Holds the changed fields of an existing firmware update. Version is the only Required field.
 * DateModified defaults to the UTC time of construction.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class UpdateFirmwareUpdateRequest
    {
        public string Title { get; set; }
        public int ProductId { get; set; }
        [Required]
        [RegularExpression("\\d{1,2}\\.\\d{1,2}\\.\\d{1,3}$", ErrorMessage = "Version number must be in the following format: 1.x.x")]
        public string Version { get; set; }
        public int FirmwareUpdateStatusId { get; set; }
        public bool RequiresSpecificAppVersion { get; set; }
        [Range(1, 99999, ErrorMessage = "Only positive number allowed")]
        public int? RequiredAppVersionAndroid { get; set; }
        [RegularExpression("\\d{1,2}\\.\\d{1,2}\\.\\d{1,3}$", ErrorMessage = "Version number must be in the following format: 1.x.x")]
        public string RequiredAppVersioniOs { get; set; }
        public string ReleaseNotesInternal { get; set; }
        [Range(1, 99999, ErrorMessage = "Only positive number allowed")]
        public int ReleaseTrackId { get; set; }
        public int CreatedByUserId { get; set; }
        /// <summary>
        /// Nullable DateTime here, whereas the create request uses a non-nullable DateTimeOffset.
        /// </summary>
        public DateTime? DateAvailable { get; set; }
        public DateTimeOffset? DateModified { get; set; } = DateTimeOffset.UtcNow;
    }
}
