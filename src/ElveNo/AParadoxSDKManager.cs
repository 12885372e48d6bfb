using System;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The game's bridge to the publisher SDK (PRILALIO): account login state and cloud storage.
    /// </summary>
    public class AParadoxSDKManager : MonoBehaviour
    {
        public static AParadoxSDKManager Instance;

        /// <summary>
        /// True only once the SDK reports a logged-in account.
        /// </summary>
        public bool IsLoggedIn { get; protected set; }

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Asks the SDK for the login state; the result gives the user name when logged in,
        /// otherwise the status text.
        /// </summary>
        public void GetStatusText(GetStatusTextResultDelegate resultCallback)
        {
            throw new NotImplementedException("unwritten: AParadoxSDKManager.GetStatusText");
        }

        /// <summary>
        /// Uploads a local file to the account's cloud storage; gameContext comes back in the result.
        /// </summary>
        public void UploadFileToCloud(string localPath, string remotePath, CloudResultDelegate resultCallback, string gameContext)
        {
            throw new NotImplementedException("unwritten: AParadoxSDKManager.UploadFileToCloud");
        }
    }
}
