/*
 * Declares asynchronous create, read, update and delete operations for firmware status records
 * keyed by integer id.
 */
using Solralia.Common.Models.Entities.v1;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v1
{
    public interface IFirmwareStatusService
    {
        Task<bool> Create(TblFirmwarestatus tblFirmwarestatus);

        Task<TblFirmwarestatus> GetById(int id);

        Task<IEnumerable<TblFirmwarestatus>> GetAll();

        /// <summary>
        /// Takes the id separately from the entity.
        /// </summary>
        Task<bool> Update(int id, TblFirmwarestatus tblFirmwarestatus);

        Task<bool> Delete(int id);
    }
}
