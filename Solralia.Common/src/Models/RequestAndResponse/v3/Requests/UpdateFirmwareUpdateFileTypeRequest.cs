/*
 * Holds the new extension and name for updating a firmware update file type.
 */
namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class UpdateFirmwareUpdateFileTypeRequest
    {
        public string Extension { get; set; }
        public string Name { get; set; }
    }
}
