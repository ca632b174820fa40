/*
 * Declares a firmware update response type with no members, so it carries no data.
 */
namespace Solralia.Common.Models.RequestAndResponse
{
    public class FirmwareUpdateResponseModel
    {
    }
}
