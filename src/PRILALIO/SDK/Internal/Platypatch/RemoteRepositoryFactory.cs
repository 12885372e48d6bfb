/*
 * Hands out remote repositories on request. Create reads the backend environment from the injected
 * Context's config and passes it both to the repository and to a fresh RepoPgpContext. It also
 * passes along the shared collaborators given to the constructor. The repository comes back in an
 * already completed task, and no I/O happens here.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    /// <summary>
    /// Creates a remote repository with its own PGP context for the configured environment; the
    /// repository still has to be initialized before use.
    /// </summary>
    [Preserve]
    internal class RemoteRepositoryFactory : IRemoteRepositoryFactory
    {
        private readonly Context _context;
        private readonly IRequestBuilderAndResponseParserFactory _requestFactory;
        private readonly IMessageValidator _messageValidator;
        private readonly IFileDownloader _fileDownloader;
        private readonly IFileIntegrityVerifier _fileIntegrityVerifier;
        private readonly IFileSystemOperation _fileSystemOperation;
        private readonly IFileIO _fileIo;
        private readonly ILogger _logger;

        [Preserve]
        public RemoteRepositoryFactory(IContext context,
            IRequestBuilderAndResponseParserFactory requestFactory,
            IMessageValidator messageValidator,
            IFileDownloader fileDownloader,
            IFileIntegrityVerifier fileIntegrityVerifier,
            IFileSystemOperation fileSystemOperation,
            IFileIO fileIo,
            ILogger logger = null)
        {
            // The `as` cast gives null when the IContext passed in is some other implementation,
            // so construction does not fail; Create then falls back to the Live environment.
            _context = context as Context;
            _requestFactory = requestFactory;
            _messageValidator = messageValidator;
            _fileDownloader = fileDownloader;
            _fileIntegrityVerifier = fileIntegrityVerifier;
            _fileSystemOperation = fileSystemOperation;
            _fileIo = fileIo;
            _logger = logger;
        }

        public Task<IRemoteRepository> Create(string repositoryName )
        {
            // If the context, its Config or the Environment is null, the environment is
            // BackendEnvironment.Live; otherwise the configured value is used as is.
            BackendEnvironment environment = _context?.Config?.Environment ?? BackendEnvironment.Live;
            // A new RepoPgpContext is built on every call, so two repositories created here never
            // hold the same PGP context object.
            IRemoteRepository repository = new RemoteRepository(repositoryName, environment,
                new RepoPgpContext(environment, _messageValidator), _messageValidator, _requestFactory,
                _fileDownloader, _fileIntegrityVerifier, _fileSystemOperation, _fileIo, _logger);
            // The work is synchronous, so the repository is wrapped in a completed task rather
            // than awaited.
            return Task.FromResult(repository);
        }
    }
}
