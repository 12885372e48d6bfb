/*
 * Asynchronously creates an IRemoteRepository for a repository identified by its name.
 */
using System.Threading.Tasks;

using PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Platypatch
{
    using PRILALIO.SDK.Contracts.Attributes;

    [Preserve]
    internal interface IRemoteRepositoryFactory 
    {
        Task<IRemoteRepository> Create(string repositoryName );
    }
}
