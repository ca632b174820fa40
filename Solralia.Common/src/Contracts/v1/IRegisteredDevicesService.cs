/*
 * Declares asynchronous create, list, read, update and delete operations for registered device
 * entities, addressed by a string id or UUID.
 */
using Solralia.Common.Models.Entities.v1;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solralia.Common.Contracts.v1
{
    public interface IRegisteredDevicesService
    {
        Task<bool> Create(Registereddevice registereddevice);

        Task<List<Registereddevice>> GetAll(int? limit);

        Task<Registereddevice> Read(string id);

        Task<bool> Update(string uuid, Registereddevice registereddevice);


        Task<bool> Delete(string uuid);

    }
}
