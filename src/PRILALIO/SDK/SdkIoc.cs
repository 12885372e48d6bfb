/*
 * Fills the context's container in two steps that Context calls from its constructor, dependencies
 * first. The first registers objects already built on the Context, plus factories that use it. The
 * second maps the mods subsystem's interfaces to their implementations, many as singletons.
 * Factory delegates run at resolve time, so they read config values and resolve other
 * registrations only then.
 */
using PRILALIO.SDK.Internal.API.Builders;
using External.TinyIoc;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Service.Mods;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK
{
    internal static class SdkIoc
    {
        internal static void RegisterSdkDependencies(this TinyIoCContainer container, Context sdk)
        {
            // Existing instances are registered, so resolving these returns the context's own
            // objects.
            container.Register<IFileIO>(sdk.FileIO);
            container.Register(sdk.PathFactory);
            container.Register(sdk.Logger);
            container.Register(sdk.Events as IInternalEventHub);
            container.Register(sdk.CancellationTokenRegister);
            // A delegate factory with no AsSingleton, so it runs on each resolve.
            container.Register<IRequestBuilderAndResponseParserFactory>((buildContainer, overloads) => new RequestBuilderAndResponseParserFactory(sdk));
            container.Register<IContext>(sdk);

            // ChunkSize.Value is read when the downloader is resolved and relies on the defaults
            // set in the Context constructor. The lock set is the static one shared by every
            // context.
            container.Register<IFileDownloader>((buildContainer, overloads) => new FileDownloader(
                buildContainer.Resolve<IRequestBuilderAndResponseParserFactory>(),
                buildContainer.Resolve<IFileIO>(),
                Context.DiskFileLocks,
                buildContainer.Resolve<ICancellationTokenRegister>(),
                buildContainer.Resolve<IInternalEventHub>(),
                buildContainer.Resolve<ILogger>(),
                sdk.Config.ChunkSize.Value));

            // IMessageValidator is registered only in RegisterSdkServices; this works because the
            // factory does not run until IRepoPgpContext is resolved.
            container.Register<IRepoPgpContext>((buildContainer, overloads) => new RepoPgpContext(sdk.Config.Environment.Value, buildContainer.Resolve<IMessageValidator>()));
        }

        internal static void RegisterSdkServices(this TinyIoCContainer container, string @namespace)
        {
            // Bound to this context's namespace; as a singleton, every resolve returns the same
            // cache, the one Context.Init initializes.
            container.Register<IModsCache>((buildContainer, overloads) => new ModsCache(@namespace, buildContainer.Resolve<IPathFactory>(), buildContainer.Resolve<IFileIO>(), buildContainer.Resolve<ILogger>())).AsSingleton();
            // Implementations mapped by type are constructed through the container's constructor
            // lookup, which lists the usable constructors with the most parameters first.
            container.Register<IPlaysetsAndModsOperationCoordinator, PlaysetsAndModsOperationCoordinator>().AsSingleton();
            container.Register<IModsBackendApiService, ModsBackendApiService>().AsSingleton();
            container.Register<IMessageValidator, MessageValidator>();
            container.Register<IFileIntegrityVerifier, FileIntegrityVerifier>();
            container.Register<IFileSystemOperation, FileSystemOperation>();
            container.Register<IRemoteRepositoryFactory, RemoteRepositoryFactory>();
            container.Register<ILocalRepoManagerFactory, LocalRepoManagerFactory>();
            container.Register<IPatchManagerFactory, PatchManagerFactory>();
            container.Register<IExecutor, Executor>();
            container.Register<IModsDownloaderService, ModsDownloaderService>().AsSingleton();
            container.Register<IModsPublishService, ModsPublishService>().AsSingleton();
            container.Register<IModsSubscriptionService, ModsSubscriptionService>().AsSingleton();
            container.Register<IPlaysetAndModsSyncService, PlaysetAndModsSyncService>().AsSingleton();
            // Context.Mods resolves this lazily on its first access.
            container.Register<IModsService, ModsService>().AsSingleton();
        }
    }
}
