/*
 * Declares an asynchronous contract for user product records, which callers can list, create,
 * update, delete or look up by id, owning user, MAC address or serial.
 */
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;

namespace Solralia.Common.Contracts.v2;

public interface IUserProductService
{
    Task<IEnumerable<UserProductModel>> Get();

    Task<UserProductModel> Get(int id);

    Task<IEnumerable<UserProductModel>> GetByUser(int userId);

    Task<UserProductModel> GetByMAC(string macAddress);

    Task<UserProductModel> GetBySerial(string serial);

    Task<UserProductModel> Create(CreateUserProductRequest request);

    /// <summary>
    /// Update and Delete report their outcome as a bool rather than returning the record.
    /// </summary>
    Task<bool> Update(int id, UpdateUserProductRequest userProduct, bool isAnonymous);

    Task<bool> Delete(int id);
}
