/*
 * Reports whether a user was created, the new user and profile IDs, and a message.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Responses
{
    public class CreateUserResponse
    {
        public bool Created { get; set; }
        public int UserId { get; set; }
        public int UserProfileId { get; set; }
        public string Message { get; set; }
    }
}
