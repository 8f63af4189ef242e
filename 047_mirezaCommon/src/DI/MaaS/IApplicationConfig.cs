/*
 * Read-only application settings: project and endpoint identifiers, a secret identifier, and two
 * integer limits about failed items.
 */
namespace mireza.Common.DI.MaaS
{
    public interface IApplicationConfig
    {
        string GoogleProjectId { get; }
        string PublicApiUrl { get; }
        string CentralProjectId { get; }
        string DomainUserListEndpoint { get; }
        string SecretId { get; }
        int MaxAttemptsToRestartFailedItems { get; }
        int FailedItemsRetryAbilityThreshold { get; }
    }
}
