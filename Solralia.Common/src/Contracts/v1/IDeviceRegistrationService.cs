/*
 * Declares the asynchronous contract for device registrations: adding one from a create request,
 * updating from an update request, deleting or fetching by device UUID, and listing a user's
 * registrations by user UUID or email.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Solralia.Common.Models.Api;
using Solralia.Common.Models.DTO.v1;

namespace Solralia.Common.Contracts.v1
{
    public interface IDeviceRegistrationService
    {
        Task<DeviceRegistration> AddRegistration(DeviceRegistrationCreateRequestModel request);

        Task<bool> UpdateRegistration(DeviceRegistrationUpdateRequestModel request);

        Task<bool> DeleteRegistration(string deviceUuid);

        Task<DeviceRegistration> GetByUuid(string deviceUuid);

        Task<List<DeviceRegistration>> GetByUser(string userUuid);

        Task<List<DeviceRegistration>> GetByEmail(string userEmail);
    }
}
