/*
 * Declares one async operation that stores a device's firmware update state and returns a bool.
 */
using Solralia.Common.Models.Api;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v1
{
    public interface IFirmwareService
    {
        Task<bool> StoreDeviceFirmwareUpdateState(DeviceFirmwareStatusCreateRequestModel request);
    }
}
