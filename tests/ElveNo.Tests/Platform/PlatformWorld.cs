using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Backend;
using ElveNo.Start;
using PRILALIO.SDK;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Platform
{
    /// <summary>
    /// Per test: a backend stand-in on a free 127.0.0.1 port, a folder per player (the persistent
    /// data path of that player's runs), and the main menu the start builds with the SDK manager.
    /// </summary>
    public abstract class PlatformWorld : IDisposable
    {
        protected readonly BackendServer Backend = new BackendServer();
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "elveno-platform-" + Guid.NewGuid().ToString("N"));

        protected PlatformWorld()
        {
            Backend.Start(0);
            Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = true;
        }

        public virtual void Dispose()
        {
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = false;
            Backend.Stop();
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }

        protected string PlayerFolder(string player)
        {
            string folder = Path.Combine(Root, player);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The player creates an account on this machine earlier (the SDK keeps the session), so
        /// the game's run logs in as this local user.
        /// </summary>
        protected void CreateAccount(string player, string email)
        {
            IContext context = Context.Create(PRILALIO.SDK.Contracts.Enums.Platform.Linux, AParadoxSDKManager.cSDKNamespace, new Config
            {
                Environment = BackendEnvironment.Local,
                BackendBaseUrl = Backend.BaseUrl,
                DiskIORoot = Path.Combine(PlayerFolder(player), "PRILALIO")
            }).GetAwaiter().GetResult();
            CreateResult created = context.Account.Create(new EmailAndPasswordCredential(email, "pw-" + player),
                PRILALIO.SDK.Contracts.Enums.Language.en, Country.SE, new DateTime(1990, 3, 7)).GetAwaiter().GetResult();
            Assert.True(created.Success, created.Error?.Details);
            context.Shutdown().GetAwaiter().GetResult();
        }

        /// <summary>
        /// A program start of this player: the main menu with the SDK manager set to the backend.
        /// </summary>
        protected AMainMenuPanel StartRun(string player, bool skipLegalChecks = false)
        {
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = true;
            Application.persistentDataPath = PlayerFolder(player);
            GameObject sdkObj = new GameObject("ParadoxSDK");
            AParadoxSDKManager sdk = sdkObj.AddComponent<AParadoxSDKManager>();
            // The test's SDK settings: the backend's address (telemetry tests also skip the legal
            // checks, as the game's own settings never do)
            sdk.SDKConfig = new Config { BackendBaseUrl = Backend.BaseUrl, SkipLegalChecksAndEnableTelemetry = skipLegalChecks };
            AWorldBuilder.BuildMainMenu();
            RunUntil(() => !sdk.IsStartingUp && sdk.SDKContext != null);
            HeadlessEngine.RunFrames(3);
            return AMainMenuPanel.Instance;
        }

        protected static void RunUntil(Func<bool> condition, int timeoutMs = 15000, Func<string> describe = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            HeadlessEngine.RunFrame();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out " + (describe != null ? describe() : ""));
                Thread.Sleep(5);
                HeadlessEngine.RunFrame();
            }
        }

        protected static AMapCreateParams SmallGame(params APlayerType[] types)
        {
            AMapCreateParams mapParams = new AMapCreateParams();
            mapParams.SizeID = ABiomeManager.Instance.DefaultMapSizeID;
            mapParams.Width = 24;
            mapParams.Height = 24;
            mapParams.BiomeSetID = ABiomeManager.Instance.DefaultBiomeSetID;
            mapParams.AdvancedStart = "";
            List<string> used = new List<string>();
            int n = 0;
            foreach (APlayerType type in types)
            {
                APlayerSetupState setup = new APlayerSetupState();
                string configID = APlayerConfigManager.Instance.PickRandomConfig(used);
                used.Add(configID);
                APlayerConfigManager.Instance.SetupFromPlayerConfig(setup, configID);
                setup.PlayerType = type;
                setup.PlayerName = (type == APlayerType.PT_Human) ? "Human" + (++n) : setup.PlayerName;
                mapParams.PlayerSetup.Add(setup);
            }
            AGameSettingsManager.CloneActiveGameSettings(ref mapParams.GameSettings);
            return mapParams;
        }

        protected static void LaunchGame(params APlayerType[] types)
        {
            // The game world's start still meets other areas' unwritten members: reported, not thrown
            HeadlessEngine.RethrowExceptions = false;
            AMainMenuPanel.Instance.OnLaunchGameButtonClicked(SmallGame(types));
            HeadlessEngine.RunFrame();
            for (int i = 0; i < 20 && AApplicationState.IsGameLoading(); ++i)
            {
                HeadlessEngine.RunFrame();
            }
            Assert.False(AApplicationState.IsGameLoading());
            HeadlessEngine.RunFrames(3);
        }
    }
}
