/*
 * Declares async product operations: reads return DTO products, while creation takes the entity
 * type.
 */
using Solralia.Common.Models.DTO.v1;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v1
{
    public interface IProductService
    {
        Task<IEnumerable<Product>> GetAllProducts();

        /// <summary>
        /// Overloads look up by string item number or integer id.
        /// </summary>
        Task<Product> GetProduct(string itemNumber);

        Task<Product> GetProduct(int id);

        Task<bool> CreateProduct(Solralia.Common.Models.Entities.v1.TblProduct product);

        Task<bool> DeleteProduct(int id);

    }
}
