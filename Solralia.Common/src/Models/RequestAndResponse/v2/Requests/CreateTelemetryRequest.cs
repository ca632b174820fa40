/*
 * Pairs a FirmwarePayload with its creation time, for creating a telemetry record.
 */
using Solralia.Common.Models.Api.Payloads;

namespace Solralia.Common.Models.RequestAndResponse.v2.Requests
{
    public class CreateTelemetryRequest
    {
        public FirmwarePayload Payload { get; set; }
        public DateTimeOffset DateCreated { get; set; }
    }
}
