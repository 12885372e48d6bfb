/*
 * Nintendo Switch contract with one synchronous call that resolves network issues and returns a
 * Result.
 */
namespace PRILALIO.SDK.Contracts.Service.ThirdParty
{
    public interface INintendoSwitchService
    {
        Contracts.Result ResolveNetworkIssues();
    }
}
