namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class UpdateFirmwareUpdateStatusRequest
    {
        /// <summary>
        /// Holds the new status name.
        /// </summary>
        public string Name { get; set; }
    }
}
