using System;
using System.IO;
using System.Threading.Tasks;
using Backend;
using PRILALIO.SDK;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using Xunit;

namespace ElveNo.Tests.Sdk
{
    /// <summary>
    /// Per test: a backend stand-in on a free 127.0.0.1 port and a disk root for the SDK, joined
    /// the way the game joins the SDK (Context.Create with a Config).
    /// </summary>
    public abstract class SdkSession : IDisposable
    {
        protected const string Namespace = "elveno";
        protected const string Email = "elf@example.test";
        protected const string Password = "tree-of-ages";

        protected readonly BackendServer Backend = new BackendServer();
        protected readonly string DiskRoot = Path.Combine(Path.GetTempPath(), "elveno-sdk-" + Guid.NewGuid().ToString("N"));

        protected SdkSession()
        {
            Backend.Start(0);
        }

        protected Task<IContext> NewContext(bool telemetry = false)
        {
            return Context.Create(PRILALIO.SDK.Contracts.Enums.Platform.Linux, Namespace, new Config
            {
                Environment = BackendEnvironment.Local,
                BackendBaseUrl = Backend.BaseUrl,
                DiskIORoot = DiskRoot,
                GameVersion = "1.0.0",
                SkipLegalChecksAndEnableTelemetry = telemetry
            });
        }

        /// <summary>
        /// A context whose player has just created an account (and is logged in with it).
        /// </summary>
        protected async Task<IContext> NewPlayer()
        {
            IContext context = await NewContext();
            CreateResult created = await context.Account.Create(new EmailAndPasswordCredential(Email, Password),
                PRILALIO.SDK.Contracts.Enums.Language.en, Country.SE, new DateTime(1990, 3, 7));
            Assert.True(created.Success, created.Error?.Details);
            return context;
        }

        public void Dispose()
        {
            Backend.Stop();
            if (Directory.Exists(DiskRoot))
            {
                Directory.Delete(DiskRoot, true);
            }
        }
    }
}
