/*
 * Declares asynchronous user registration operations: adding from a create request, listing with
 * an optional limit, fetching by id and updating; it also inherits the IPrivacyDataContainer
 * contract.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Solralia.Common.Models.Api;
using Solralia.Common.Models.DTO.v1;
using Solralia.Common.Models.Entities.v1;

namespace Solralia.Common.Contracts.v1
{
    public interface IUserRegistrationService : IPrivacyDataContainer
    {
        Task<AppUserRegistration> AddRegistration(AppUserRegistrationCreateRequestModel model);

        Task<IEnumerable<Registration>> Get(int? limit);

        Task<Registration> GetById(string id);

        Task<bool> UpdateRegistration(AppUserRegistrationUpdateRequestModel registrationUpdateRequest);
    }
}
