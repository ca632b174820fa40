/*
 * Declares asynchronous support ticket operations: fetching by id, by hash or by ticket type,
 * listing all, and creating from a request.
 */
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.Entities.v2;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v2
{
    public interface ICustomerSupportTicketService
    {
        Task<CustomerSupportTicketModel> GetTicketByIdAsync(int id);
        Task<CustomerSupportTicketModel> GetTicketByHash(string hash);
        /// <summary>
        /// Returns entity objects, unlike the other reads, which return CustomerSupportTicketModel.
        /// </summary>
        Task<IEnumerable<CustomerSupportTicket>> GetAllTickets();
        Task<IEnumerable<CustomerSupportTicketModel>> GetByTicketType(int type);
        Task<CustomerSupportTicketModel> CreateAsync(CreateSupportTicketRequest request);
    }
}
