/*
 * Shapes a firmware update for return. Status and release track are names rather than IDs, and the
 * Android app version is a string rather than the request's int. It also carries lists of
 * per-locale release notes and update files.
 */
using Solralia.Common.Models.Entities.v2;

namespace Solralia.Common.Models.RequestAndResponse.v3.Responses
{
    public class FirmwareUpdateResponse
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string Status { get; set; }
        public DateTime DateAvailable { get; set; }
        public string ReleaseTrack { get; set; }
        public bool RequiresSpecificAppVersion { get; set; }
        public string RequiredAppVersionAndroid { get; set; }
        public string RequiredAppVersioniOs { get; set; }
        public string ReleaseNotesInternal { get; set; }

        public List<ReleaseNote> ReleaseNotes { get; set; }
        public List<UpdateFile> UpdateFiles { get; set; }
    }

    /// <summary>
    /// One release note text tied to one locale ID.
    /// </summary>
    public class ReleaseNote
    {
        public int LocaleId { get; set; }
        public string ReleaseNotes { get; set; }
    }

    /// <summary>
    /// One file of an update: its install order, an OTA flag, component and file type IDs, a
    /// version identifier, a SHA-256 hash and a download URL.
    /// </summary>
    public class UpdateFile
    {
        public int InstallOrder { get; set; }
        /// <summary>
        /// Nullable, so an unknown OTA capability stays distinct from false.
        /// </summary>
        public bool? CanOta { get; set; }
        public int ComponentTypeId { get; set; }
        public int FirmwareUpdateFileTypeId { get; set; }
        public string VersionIdentifier { get; set; }
        public string Sha256Hash { get; set; }
        public string DownloadUrl { get; set; }
    }
}
