/*
 * Declares storing a firmware log for a MAC address, which returns a payload, and listing v2
 * telemetry entities for a product id.
 */
using Solralia.Common.Models.Api;
using Solralia.Common.Models.Api.Payloads;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v2
{
    public interface ITelemetryService
    {
        Task<FirmwarePayload> CreateFirmwareLog(string macAddress, FirmwarePayload request);
        Task<List<Models.Entities.v2.Telemetry>> GetByProduct(int productId);
    }
}
