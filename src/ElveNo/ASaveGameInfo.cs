using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ElveNo
{
    /// <summary>
    /// Summary of a save game, written as XML beside the save (".saveinfo") so the save list can
    /// be shown without loading the save itself.
    /// </summary>
    [Serializable]
    public class ASaveGameInfo
    {
        public string GameID;
        public DateTime Timestamp;
        public int TurnCount;
        public string Filename;
        public int SaveFormat;
        public string BuildVersion;
        public string MapSizeID;
        public string MapBiomeID;
        public bool IsAutoSave;
        public bool IsCloudSave;
        public bool IsOnlineHotseat;
        public string CreationBuildVer;
        public string AgeImagePath;
        public int ActivePlayerCount;
        public List<ASaveGamePlayerEntry> RealPlayers = new List<ASaveGamePlayerEntry>();

        public string GetFilename()
        {
            return Filename;
        }

        /// <summary>
        /// Reads a save game info from XML held in memory; returns null when it can't be read.
        /// </summary>
        public static ASaveGameInfo Create(MemoryStream memoryStream)
        {
            if (memoryStream == null)
            {
                return null;
            }
            try
            {
                memoryStream.Position = 0;
                XmlSerializer serializer = new XmlSerializer(typeof(ASaveGameInfo));
                return serializer.Deserialize(memoryStream) as ASaveGameInfo;
            }
            catch (InvalidOperationException exc)
            {
                ALogger.LogWarning("Unable to deserialize ASaveGameInfo from memory: " + exc.Message);
            }
            return null;
        }
    }
}
