/*
 * Declares two asynchronous reports: users paired with their products, and counts of registered
 * devices, each built from its own request model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Solralia.Common.Models.RequestAndResponse;

namespace Solralia.Common.Contracts.v1
{
    public interface IReportingService
    {
        Task<List<UserEmailAndProductReportResponseModel>> GetUsersWithProducts(UserEmailAndProductReportRequestModel request, bool returnAllRecords);

        Task<List<RegisteredDeviceCountReportResponseModel>> GetDeviceCountReport(RegisteredDeviceCountReportRequestModel request);
    }
}
