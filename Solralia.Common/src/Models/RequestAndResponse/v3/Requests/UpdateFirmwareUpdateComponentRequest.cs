/*
 * Holds the new name for updating a firmware update component.
 */
namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class UpdateFirmwareUpdateComponentRequest
    {
        public string Name { get; set; }
    }
}
