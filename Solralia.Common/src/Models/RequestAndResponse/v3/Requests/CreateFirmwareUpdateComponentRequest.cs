/*
 * Holds the name for creating a firmware update component.
 */
namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class CreateFirmwareUpdateComponentRequest
    {
        public string Name { get; set; }
    }
}
