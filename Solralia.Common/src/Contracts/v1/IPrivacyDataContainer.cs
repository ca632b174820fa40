namespace Solralia.Common.Contracts.v1
{
    /// <summary>
    /// Marks a service that holds personal data (fields marked with [PrivateData]).
    /// </summary>
    public interface IPrivacyDataContainer
    {
    }
}
