/*
 * Declares an asynchronous contract for firmware update records: creating and updating them,
 * looking them up by id, name or product, finding the latest entry for a product or a device's MAC
 * or serial, and reading statuses, release notes and files.
 */
using Solralia.Common.Models.DTO.v3;
using Solralia.Common.Models.Entities.v2;
using Solralia.Common.Models.RequestAndResponse.v3.Requests;

namespace Solralia.Common.Contracts.v3;

public interface IFirmwareUpdateService
{
    Task<int> Create(CreateFirmwareUpdateRequest request);

    /// <summary>
    /// Update takes the entity type itself, while Create takes a request object and returns only
    /// the new int id.
    /// </summary>
    Task<bool> Update(int id, FirmwareUpdate request);

    Task<FirmwareUpdate> Get(int id);

    Task<FirmwareUpdate> GetByName(string name);

    Task<List<FirmwareUpdate>> GetByProduct(int productId);

    Task<FirmwareUpdate> GetLatestByProduct(int productId);

    Task<FirmwareUpdate> GetLatestFirmwareUpdateByMac(string mac);

    Task<FirmwareUpdate> GetLatestFirmwareUpdateBySerial(string serial);

    /// <summary>
    /// The component name and both version bounds are passed as strings.
    /// </summary>
    Task<List<FirmwareUpdateFile>> GetUpdatePath(int productId, string component, string versionMin, string versionMax);

    Task<IEnumerable<FirmwareUpdate>> GetAll();

    Task<IEnumerable<int>> GetAvailableProducts();

    Task<IEnumerable<FirmwareUpdateStatus>> GetFirmwareUpdateStatuses();

    Task<FirmwareUpdateReleaseNoteModel> GetReleaseNote(int id);

    Task<List<FirmwareUpdateReleaseNoteModel>> GetReleaseNotesByFirmware(int firmwareUpdateId);

    Task<List<FirmwareUpdateFileModel>> GetUpdateFilesByFirmware(int firmwareUpdateId);
}
