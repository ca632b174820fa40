/*
 * Holds the name for creating a firmware update status.
 */
namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class CreateFirmwareUpdateStatusRequest
    {
        public string Name { get; set; }
    }
}
