using System;

namespace ElveNo
{
    /// <summary>
    /// A save file and its info file on their way to cloud storage. Each file records whether it
    /// has been stored, so a retry read back from the ".pending" file resumes where it stopped.
    /// </summary>
    [Serializable]
    public class ACloudSavePair
    {
        /// <summary>
        /// One local file and where it goes in cloud storage.
        /// </summary>
        [Serializable]
        public class CloudFile
        {
            public string LocalPath;
            public string RemotePath;
            public bool HasBeenStored;
        }

        public string GameID;
        public string PendingUploadFilepath;
        public CloudFile SaveFile = new CloudFile();
        public CloudFile InfoFile = new CloudFile();
    }
}
