/*
 * Builds LocalRepoManager instances for a repo path, app name and version, handing each one the
 * file IO, filesystem operation and optional logger supplied once to this factory.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    [Preserve]
    internal class LocalRepoManagerFactory : ILocalRepoManagerFactory
    {
        private readonly IFileIO _fileIo;
        private readonly IFileSystemOperation _fileSystemOperation;
        private readonly ILogger _logger;

        [Preserve]
        public LocalRepoManagerFactory(IFileIO fileIo, IFileSystemOperation fileSystemOperation, ILogger logger = null)
        {
            _fileIo = fileIo;
            _fileSystemOperation = fileSystemOperation;
            _logger = logger;
        }

        /// <summary>
        /// Each call returns a new manager. A null version makes that manager's non-clear uninstall
        /// read the installed version from disk.
        /// </summary>
        public ILocalRepoManager Create(string absoluteRepoPath, string appName, string version)
        {
            return new LocalRepoManager(absoluteRepoPath, appName, version, _fileIo, _fileSystemOperation, _logger);
        }
    }
}
