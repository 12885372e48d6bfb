/*
 * Builds a local repository manager bound to one absolute repo path, app name and version.
 */
namespace PRILALIO.SDK.Internal.Platypatch
{
    using PRILALIO.SDK.Contracts.Attributes;

    [Preserve]
    internal interface ILocalRepoManagerFactory
    {
        ILocalRepoManager Create(string absoluteRepoPath, string appName, string version);
    }
}
