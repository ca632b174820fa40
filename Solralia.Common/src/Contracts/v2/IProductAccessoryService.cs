/*
 * Declares asynchronous create, update, delete and read operations for product accessories; create
 * returns an int and reads return ProductAccessoryModel DTOs.
 */
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v2
{
    public interface IProductAccessoryService
    {
        Task<int> Create(CreateProductAccessoryRequest request);
        /// <summary>
        /// Update takes the id apart from the request.
        /// </summary>
        Task<bool> Update(int id, UpdateProductAccessoryRequest request);
        Task<bool> Delete(int id);
        Task<ProductAccessoryModel> Get(int id);
        Task<IEnumerable<ProductAccessoryModel>> GetAll();
    }
}
