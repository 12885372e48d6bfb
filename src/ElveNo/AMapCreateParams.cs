/*
 * Holds the settings a new map is made from and writes them to the log as readable text. DumpToLog
 * builds one string in a fixed order: a line of map values, a line of mode flags, then one line
 * per player and one per game setting. It sends that string to ALogger in a single call, so the
 * lines stay together in the log.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ElveNo
{
    /// <summary>
    /// Everything needed to create a new map: seed, size, biome set, players and game settings.
    /// Kept with the map so a save knows how its world was made.
    /// </summary>
    [Serializable]
    public class AMapCreateParams
    {
        public bool TestMode;
        public bool UseHotseatSave;
        public List<ABiomeDataParam> BiomeParams = new List<ABiomeDataParam>();
        public List<AGameSetting> GameSettings = new List<AGameSetting>();
        public List<APlayerSetupState> PlayerSetup = new List<APlayerSetupState>();
        public int Height;
        public int Seed;
        public int Width;
        public string AdvancedStart;
        public string BiomeSetID;
        public string CreationBuildVer;
        public string SizeID;

        /// <summary>
        /// Null lists and null entries are skipped rather than logged, so a partly filled set can
        /// still be dumped.
        /// </summary>
        public void DumpToLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("AMapCreateParams:");
            sb.AppendLine(string.Format("  Seed={0} Width={1} Height={2} SizeID={3} BiomeSetID={4}", Seed, Width, Height, SizeID, BiomeSetID));
            sb.AppendLine(string.Format("  AdvancedStart={0} TestMode={1} UseHotseatSave={2} CreationBuildVer={3}", AdvancedStart, TestMode, UseHotseatSave, CreationBuildVer));
            if (PlayerSetup != null)
            {
                for (int i = 0; i < PlayerSetup.Count; ++i)
                {
                    APlayerSetupState ps = PlayerSetup[i];
                    if (ps == null)
                    {
                        continue;
                    }
                    // Players are numbered from one by list position, so a skipped null entry
                    // leaves a gap: non-null entries at positions 0 and 2 print as Player 1 and
                    // Player 3. A null StartupBonuses prints as an empty field.
                    sb.AppendLine(string.Format("  Player {0}: Type={1} ConfigID={2} Name={3} AIDifficulty={4} Color={5} Bonuses={6}",
                        i + 1, ps.PlayerType, ps.ConfigID, ps.PlayerName, ps.AIDifficulty, ps.ColorProfileIndex,
                        (ps.StartupBonuses != null) ? string.Join(",", ps.StartupBonuses) : ""));
                }
            }
            if (GameSettings != null)
            {
                foreach (AGameSetting gs in GameSettings)
                {
                    if (gs == null)
                    {
                        continue;
                    }
                    sb.AppendLine(string.Format("  Setting {0}={1} (Deck={2} Card={3})", gs.SettingID, gs.SettingValue, gs.DeckID, gs.CardID));
                }
            }
            ALogger.Log(sb.ToString());
        }
    }
}
