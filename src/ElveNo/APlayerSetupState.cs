using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// How one player is set up for a match: nation, names, flag, colour, AI difficulty and
    /// startup bonuses. Also the form of the custom nation XML files.
    /// </summary>
    [Serializable]
    public class APlayerSetupState
    {
        public APlayerType PlayerType;
        public bool IsCustomNation;
        public bool IsSplinterNation;
        public List<string> StartupBonuses = new List<string>();
        public int AIDifficulty;
        public int ColorProfileIndex;
        public string CityNameCollection;
        public string ConfigID;
        public string Flag;
        public string NationName;
        public string Personality;
        public string PlayerName;
        public string PublicSaveInfoURL;
        public string PublicSaveURL;
        public string SplinterPlayerName;
        public string TownNameCollection;
        public ulong PlatformID;

        /// <summary>
        /// Copies every field; the startup bonus list is copied, not shared.
        /// </summary>
        public void CopyFrom(APlayerSetupState source)
        {
            PlayerType = source.PlayerType;
            IsCustomNation = source.IsCustomNation;
            IsSplinterNation = source.IsSplinterNation;
            StartupBonuses = (source.StartupBonuses != null) ? new List<string>(source.StartupBonuses) : new List<string>();
            AIDifficulty = source.AIDifficulty;
            ColorProfileIndex = source.ColorProfileIndex;
            CityNameCollection = source.CityNameCollection;
            ConfigID = source.ConfigID;
            Flag = source.Flag;
            NationName = source.NationName;
            Personality = source.Personality;
            PlayerName = source.PlayerName;
            PublicSaveInfoURL = source.PublicSaveInfoURL;
            PublicSaveURL = source.PublicSaveURL;
            SplinterPlayerName = source.SplinterPlayerName;
            TownNameCollection = source.TownNameCollection;
            PlatformID = source.PlatformID;
        }

        /// <summary>
        /// Resources folder of the flag sprites, each named by its Flag ID.
        /// </summary>
        public static string cFlagSpritePath = "UI/Icons/Flags/";

        public Sprite GetFlagSprite()
        {
            if (string.IsNullOrEmpty(Flag))
            {
                return null;
            }
            return Resources.Load<Sprite>(cFlagSpritePath + Flag);
        }
    }
}
