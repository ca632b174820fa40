/*
 * Holds the extension and name for creating a firmware update file type.
 */
namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class CreateFirmwareUpdateFileTypeRequest
    {
        public string Extension { get; set; }
        public string Name { get; set; }
    }
}
