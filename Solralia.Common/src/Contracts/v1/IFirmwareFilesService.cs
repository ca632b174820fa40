/*
 * Declares the asynchronous contract for firmware file records and the lookup tables they
 * reference, such as locales, components, file types, statuses and products.
 */
namespace Solralia.Common.Contracts.v1
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Solralia.Common.Models.Entities.v1;
    using Solralia.Common.Models.RequestAndResponse;

    public interface IFirmwareFilesService
    {
        Task<bool> Update(string id, TblFirmwarefiles newItem);

        Task<bool> Create(FirmwareUpdateRequestModel request);

        /// <summary>
        /// Deletes by a single composite key string rather than the string id used by Update and
        /// GetById.
        /// </summary>
        Task<bool> Delete(string compositeKey);

        Task<List<TblFirmwarefiles>> GetAllFirmwareFiles();

        Task<TblFirmwarefiles> GetById(string id);

        Task<IEnumerable<TblLocale>> GetAllLocales();

        Task<IEnumerable<TblComponent>> GetAllComponents();

        Task<IEnumerable<TblFiletype>> GetAllFileTypes();

        Task<IEnumerable<TblFirmwarestatus>> GetAllFirmwareStatuses();

        Task<IEnumerable<TblProduct>> GetAllProducts();

        Task<bool> AddFirmwareFile(FirmwareUpdateRequestModel model);

        Task<bool> VersionIdExists(string versionId, int productId, int status);
    }
}
