/*
 * Declares an asynchronous contract for managing user records, with lookups by numeric id, Auth0
 * id, email or a free-text search string.
 */
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;

namespace Solralia.Common.Contracts.v2;

public interface IUsersService
{
    /// <summary>
    /// Create returns only the new user's int id.
    /// </summary>
    Task<int> Create(CreateUserRequest request);

    Task<IEnumerable<UserModel>> GetAllUsers();

    Task<IEnumerable<UserModel>> GetUsersBySearch(string search);

    Task<UserModel> GetByUserId(int id);

    Task<UserModel> GetByAuth0Id(string id);

    Task<UserModel> GetByEmail(string email);

    Task<bool> UpdateUser(int id, UpdateUserRequest request);

    Task<bool> DeleteUser(int id);
}
