/*
 * Declares asynchronous phased rollout operations: listing and fetching rollouts, listing rollout
 * products overall, per rollout or by MAC address, creating, updating and switching rollouts on or
 * off.
 */
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.Entities.v2;
using Solralia.Common.Models.RequestAndResponse.v2;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v2
{
    public interface IPhasedRolloutService
    {
        Task<IEnumerable<PhasedRolloutModel>> Get();
        Task<IEnumerable<PhasedRolloutProduct>> GetRolloutProducts();
        Task<IEnumerable<PhasedRolloutProduct>> GetRolloutProducts(int phasedRolloutId);
        Task<IEnumerable<PhasedRolloutProductModel>> GetRolloutProductsByMac(string MAC);
        Task<PhasedRolloutModel> Get(int id);
        Task<int> Create(CreatePhasedRolloutRequest request);
        Task<bool> Update(int id, UpdatePhasedRolloutRequest request);
        /// <summary>
        /// Rollouts are disabled and re-enabled instead of deleted; no delete operation is
        /// declared.
        /// </summary>
        Task<bool> Disable(int id);
        Task<bool> Enable(int id);
    }
}
