using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using PRILALIO.SDK;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;

namespace ElveNo
{
    /// <summary>
    /// The game's bridge to the publisher SDK (PRILALIO): account login state and cloud storage.
    /// </summary>
    public class AParadoxSDKManager : MonoBehaviour
    {
        public static AParadoxSDKManager Instance;

        /// <summary>
        /// The game's namespace at the publisher's backend.
        /// </summary>
        public const string cSDKNamespace = "elveno";

        /// <summary>
        /// Environment variables and command-line switches naming the local user's account; without
        /// them the login rests on the session the SDK kept from the last run.
        /// </summary>
        public const string cEmailEnvVar = "PRILALIO_EMAIL";
        public const string cPasswordEnvVar = "PRILALIO_PASSWORD";
        public const string cEmailArg = "-prilalio-email";
        public const string cPasswordArg = "-prilalio-password";

        /// <summary>
        /// The SDK settings of the scene. Left null, the SDK runs against the local backend
        /// (its address from PRILALIO_BACKEND_URL, else the SDK's local default) with its files under
        /// the persistent data path.
        /// </summary>
        public Config SDKConfig;

        /// <summary>
        /// True only once the SDK reports a logged-in account.
        /// </summary>
        public bool IsLoggedIn { get; protected set; }

        /// <summary>
        /// True while the SDK is being set up or the login is under way.
        /// </summary>
        public bool IsStartingUp { get; protected set; }

        /// <summary>
        /// The SDK context; null until it has been created.
        /// </summary>
        public IContext SDKContext { get; protected set; }

        public string UserName { get; protected set; } = "";
        public string UserID { get; protected set; } = "";
        public string StatusText { get; protected set; } = "";

        /// <summary>
        /// Public addresses of the files uploaded this run, by remote path.
        /// </summary>
        protected Dictionary<string, string> PublicURLs = new Dictionary<string, string>();

        /// <summary>
        /// The startup under way (context creation and login), until its result is handed over.
        /// </summary>
        protected Task<StartupOutcome> StartupTask;
        protected const int cStartupWaitOnDestroyMs = 5000;

        protected List<GetStatusTextResultDelegate> PendingStatusCallbacks = new List<GetStatusTextResultDelegate>();

        /// <summary>
        /// SDK replies arrive off the main thread; they are handed to the game from Update.
        /// </summary>
        protected ConcurrentQueue<Action> MainThreadActions = new ConcurrentQueue<Action>();

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            StartSDK();
        }

        void Update()
        {
            Action action;
            while (MainThreadActions.TryDequeue(out action))
            {
                action();
            }
        }

        void OnDestroy()
        {
            if (SDKContext == null && StartupTask != null)
            {
                // A startup not handed over yet is let finish and its context shut down, so nothing
                // of it is left running (or writing to disk) after the manager is gone
                try
                {
                    if (StartupTask.Wait(cStartupWaitOnDestroyMs) && StartupTask.Result != null)
                    {
                        SDKContext = StartupTask.Result.Context;
                    }
                }
                catch (AggregateException)
                {
                }
            }
            if (SDKContext != null)
            {
                SDKContext.Shutdown().Wait(cStartupWaitOnDestroyMs);
                SDKContext = null;
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Creates the SDK context and logs in as the local user; the result arrives in a later frame.
        /// </summary>
        public void StartSDK()
        {
            if (IsStartingUp || SDKContext != null)
            {
                return;
            }
            IsStartingUp = true;
            StatusText = "Connecting";
            Config config = BuildConfig();
            string email = GetSetting(cEmailEnvVar, cEmailArg);
            string password = GetSetting(cPasswordEnvVar, cPasswordArg);
            StartupTask = StartupAsync(config, email, password);
            RunAsync(StartupTask, OnStartupDone);
        }

        protected Config BuildConfig()
        {
            Config config = new Config();
            if (SDKConfig != null)
            {
                config.SetIfNotNull(SDKConfig);
            }
            if (config.Environment == null)
            {
                config.Environment = BackendEnvironment.Local;
            }
            if (string.IsNullOrEmpty(config.DiskIORoot))
            {
                config.DiskIORoot = Path.Combine(Application.persistentDataPath, "PRILALIO");
            }
            if (string.IsNullOrEmpty(config.GameVersion))
            {
                config.GameVersion = string.IsNullOrEmpty(AUIManager.BuildVersion) ? "0" : AUIManager.BuildVersion;
            }
            return config;
        }

        protected static string GetSetting(string envVar, string argName)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (string.Equals(args[i], argName, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }
            return Environment.GetEnvironmentVariable(envVar);
        }

        protected class StartupOutcome
        {
            public IContext Context;
            public bool LoggedIn;
            public string UserID;
            public string UserName;
            public string Error;
        }

        protected static async Task<StartupOutcome> StartupAsync(Config config, string email, string password)
        {
            StartupOutcome outcome = new StartupOutcome();
            outcome.Context = await Context.Create(Platform.Linux, cSDKNamespace, config).ConfigureAwait(false);
            LoginResult login = await outcome.Context.Account.Startup().ConfigureAwait(false);
            bool loggedIn = login.Success && ((StartupResult)login).IsLoggedIn;
            if (!loggedIn && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
            {
                login = await outcome.Context.Account.Login(new EmailAndPasswordCredential(email, password)).ConfigureAwait(false);
                loggedIn = login.Success;
            }
            if (!loggedIn)
            {
                outcome.Error = (login.Error != null) ? login.Error.Details : null;
                return outcome;
            }
            outcome.LoggedIn = true;
            outcome.UserID = login.UserId ?? "";

            // The display name: the game profile's, else the social one's, else the account's email
            GetProfileResultHolder profile = await GetDisplayNameAsync(outcome.Context).ConfigureAwait(false);
            outcome.UserName = profile.Name;
            if (string.IsNullOrEmpty(outcome.UserName))
            {
                GetDetailsResult details = await outcome.Context.Account.GetDetails().ConfigureAwait(false);
                outcome.UserName = (details.Success && !string.IsNullOrEmpty(details.Email)) ? details.Email : outcome.UserID;
            }
            return outcome;
        }

        protected class GetProfileResultHolder
        {
            public string Name;
        }

        protected static async Task<GetProfileResultHolder> GetDisplayNameAsync(IContext context)
        {
            GetProfileResultHolder holder = new GetProfileResultHolder();
            var profile = await context.Profile.Get().ConfigureAwait(false);
            if (profile.Success)
            {
                if (profile.Game != null && !string.IsNullOrEmpty(profile.Game.DisplayName))
                {
                    holder.Name = profile.Game.DisplayName;
                }
                else if (profile.Social != null && !string.IsNullOrEmpty(profile.Social.DisplayName))
                {
                    holder.Name = profile.Social.DisplayName;
                }
            }
            return holder;
        }

        protected void OnStartupDone(StartupOutcome outcome, Exception error)
        {
            IsStartingUp = false;
            if (outcome != null)
            {
                SDKContext = outcome.Context;
            }
            if (error != null || outcome == null)
            {
                IsLoggedIn = false;
                StatusText = "SDK unavailable";
                ALogger.LogWarning("PRILALIO SDK start failed: " + (error != null ? error.Message : ""));
            }
            else if (!outcome.LoggedIn)
            {
                IsLoggedIn = false;
                StatusText = "Not logged in";
                if (!string.IsNullOrEmpty(outcome.Error))
                {
                    ALogger.LogWarning("PRILALIO login failed: " + outcome.Error);
                }
            }
            else
            {
                IsLoggedIn = true;
                UserID = outcome.UserID;
                UserName = outcome.UserName ?? "";
                StatusText = UserName;
            }

            // The game's telemetry goes through the SDK's service from now on
            if (ATelemetryManager.Instance != null && SDKContext != null)
            {
                ATelemetryManager.Instance.Telemetry = SDKContext.Telemetry;
            }

            List<GetStatusTextResultDelegate> callbacks = new List<GetStatusTextResultDelegate>(PendingStatusCallbacks);
            PendingStatusCallbacks.Clear();
            foreach (GetStatusTextResultDelegate callback in callbacks)
            {
                AnswerStatus(callback);
            }
        }

        /// <summary>
        /// Asks the SDK for the login state; the result gives the user name when logged in,
        /// otherwise the status text.
        /// </summary>
        public void GetStatusText(GetStatusTextResultDelegate resultCallback)
        {
            if (resultCallback == null)
            {
                return;
            }
            if (IsStartingUp)
            {
                // Answered once the login has come back
                PendingStatusCallbacks.Add(resultCallback);
                return;
            }
            AnswerStatus(resultCallback);
        }

        protected void AnswerStatus(GetStatusTextResultDelegate resultCallback)
        {
            resultCallback(IsLoggedIn, IsLoggedIn ? UserName : StatusText);
        }

        /// <summary>
        /// Uploads a local file to the account's cloud storage; gameContext comes back in the result.
        /// The file is stored public, so the other players of a hotseat game can fetch it by its
        /// address (GetPublicURL).
        /// </summary>
        public void UploadFileToCloud(string localPath, string remotePath, CloudResultDelegate resultCallback, string gameContext)
        {
            if (!IsLoggedIn || SDKContext == null)
            {
                Answer(resultCallback, false, gameContext, "Not logged in");
                return;
            }
            IContext context = SDKContext;
            RunAsync(context.DataStorage.CloudSave.Upload(Path.GetFullPath(localPath), remotePath, true), (result, error) =>
            {
                if (error != null || result == null)
                {
                    Answer(resultCallback, false, gameContext, error != null ? error.Message : "No reply");
                    return;
                }
                if (result.Success && !string.IsNullOrEmpty(result.Url))
                {
                    PublicURLs[remotePath] = result.Url;
                }
                Answer(resultCallback, result.Success, gameContext, result.Success ? null : ErrorText(result));
            });
        }

        /// <summary>
        /// Downloads a file of the account's cloud storage to a local path.
        /// </summary>
        public void DownloadFileFromCloud(string remotePath, string localPath, CloudResultDelegate resultCallback, string gameContext)
        {
            if (!IsLoggedIn || SDKContext == null)
            {
                Answer(resultCallback, false, gameContext, "Not logged in");
                return;
            }
            IContext context = SDKContext;
            RunAsync(context.DataStorage.CloudSave.Download(remotePath, Path.GetFullPath(localPath)), (result, error) =>
            {
                if (error != null || result == null)
                {
                    Answer(resultCallback, false, gameContext, error != null ? error.Message : "No reply");
                    return;
                }
                Answer(resultCallback, result.Success, gameContext, result.Success ? null : ErrorText(result));
            });
        }

        /// <summary>
        /// Downloads a file another player stored public, by its address, to a local path.
        /// </summary>
        public void DownloadPublicFile(string url, string localPath, CloudResultDelegate resultCallback, string gameContext)
        {
            if (!IsLoggedIn || string.IsNullOrEmpty(url))
            {
                Answer(resultCallback, false, gameContext, IsLoggedIn ? "No address" : "Not logged in");
                return;
            }
            RunAsync(FetchAsync(url, localPath), (ok, error) =>
            {
                Answer(resultCallback, error == null && ok, gameContext, error != null ? error.Message : (ok ? null : "Download failed: " + url));
            });
        }

        protected static async Task<bool> FetchAsync(string url, string localPath)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                byte[] bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                string dir = Path.GetDirectoryName(Path.GetFullPath(localPath));
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(localPath, bytes);
                return true;
            }
        }

        /// <summary>
        /// The public address of a file uploaded this run; null if it has not been uploaded.
        /// </summary>
        public string GetPublicURL(string remotePath)
        {
            string url;
            return (remotePath != null && PublicURLs.TryGetValue(remotePath, out url)) ? url : null;
        }

        protected static string ErrorText(Result result)
        {
            if (result.Error == null)
            {
                return "Cloud request failed";
            }
            return string.IsNullOrEmpty(result.Error.Details) ? result.Error.ToString() : result.Error.Details;
        }

        protected static void Answer(CloudResultDelegate resultCallback, bool success, string gameContext, string errorMsg)
        {
            if (resultCallback == null)
            {
                return;
            }
            ACloudServiceResult result = new ACloudServiceResult();
            result.Success = success;
            result.GameContext = gameContext;
            result.ErrorMsg = errorMsg;
            resultCallback(result);
        }

        /// <summary>
        /// Runs an SDK call and hands its result (or failure) to onDone on the main thread.
        /// </summary>
        protected void RunAsync<T>(Task<T> task, Action<T, Exception> onDone)
        {
            task.ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    Exception ex = t.Exception != null ? t.Exception.GetBaseException() : new TaskCanceledException();
                    MainThreadActions.Enqueue(() => onDone(default(T), ex));
                }
                else
                {
                    T value = t.Result;
                    MainThreadActions.Enqueue(() => onDone(value, null));
                }
            });
        }
    }
}
