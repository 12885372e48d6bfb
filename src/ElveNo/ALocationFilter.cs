/*
 * Turns a comma-separated option string into requirement flags, then tests locations against them.
 * ParseParams has to run before CheckFilter. Each recognised option only switches its requirement
 * on, or sets the tag or the land and water flags, so parsing a second string adds to the first
 * rather than replacing it. CheckFilter rejects a location at the first requirement it fails and
 * accepts it when none fail.
 */
using ElveNo;
using System.Collections.Generic;

namespace ElveNo {
	public class ALocationFilter {

        /// <summary>
        /// Options are matched by prefix with StartsWith, so any text after the prefix is ignored
        /// for options that take no value. TileType, TileTerrainTag, AllowLand and AllowWater
        /// expect exactly one colon-separated value.
        /// </summary>
        public static string cLocFilterTileType = "TileType";
        public static string cLocFilterTileClear = "TileClear";
        public static string cLocFilterTileEmpty = "TileEmpty";
        public static string cLocFilterTileNotSettlement = "TileNotSettlement";
        public static string cLocFilterTileTerrainTag = "TileTerrainTag";
		public static string cLocFilterAllowLand = "AllowLand";
		public static string cLocFilterAllowWater = "AllowWater";

        public bool RequireTileTypeNeutral = false;
        public bool RequireTileTypeFriendly = false;
        public bool RequireClearTile = false;
        public bool RequireNotSettlement = false;
        public bool RequireNoUnits = false;
        public string RequireTerrainTag = "";
		public bool AllowLand = true;
        public bool AllowWater = false;

        public void ParseParams(string paramText)
        {
            // A null or empty string leaves every field at its current value.
            if (!string.IsNullOrEmpty(paramText))
            {
                List<string> splitparams = AGame.Split(paramText, ',');

                foreach (string p in splitparams)
                {
                    // For example, "TileType:TILE_NEUTRAL,TileEmpty" sets RequireTileTypeNeutral
                    // and RequireNoUnits. A TileType value other than TILE_NEUTRAL or
                    // TILE_FRIENDLY splits into two parts but sets nothing.
                    if (p.StartsWith(cLocFilterTileType))
                    {
                        List<string> innerParams = AGame.Split(p, ':');

                        // A part with no colon, or with more than one, does not split into exactly
                        // two pieces and is skipped with a warning.
                        if (innerParams.Count != 2)
                        {
                            ALogger.LogWarning(string.Format("Malformed inner extra param {0}!", splitparams));
                            continue;
                        }
                        else if (innerParams[1] == "TILE_NEUTRAL")
                        {
                            RequireTileTypeNeutral = true;
                        }
                        else if (innerParams[1] == "TILE_FRIENDLY")
                        {
                            RequireTileTypeFriendly = true;
                        }
                    }
                    else if(p.StartsWith(cLocFilterTileClear))
                    {
                        RequireClearTile = true;
                    }
                    else if (p.StartsWith(cLocFilterTileEmpty))
                    {
                        RequireNoUnits = true;
                    }
                    else if (p.StartsWith(cLocFilterTileNotSettlement))
                    {
                        RequireNotSettlement = true;
                    }
                    else if (p.StartsWith(cLocFilterTileTerrainTag))
                    {
                        List<string> innerParams = AGame.Split(p, ':');

                        if (innerParams.Count != 2)
                        {
                            ALogger.LogWarning(string.Format("Malformed inner extra param {0}!", splitparams));
                            continue;
                        }
                        else
                        {
                            RequireTerrainTag = AGame.SanitizeTag(innerParams[1]);
                        }
                    }
                    else if(p.StartsWith(cLocFilterAllowLand))
                    {
                        List<string> innerParams = AGame.Split(p, ':');

                        if (innerParams.Count != 2)
                        {
                            ALogger.LogWarning(string.Format("Malformed inner extra param {0}!", splitparams));
                            continue;
                        }
                        else
                        {
							bool allowLand = true;
							// When the text is not a bool, TryParse writes false, so
							// "AllowLand:yes" turns land off instead of keeping the default of
							// true.
							bool.TryParse(innerParams[1], out allowLand);
							AllowLand = allowLand;
                        }
                    }
                    else if(p.StartsWith(cLocFilterAllowWater))
                    {
                        List<string> innerParams = AGame.Split(p, ':');

                        if (innerParams.Count != 2)
                        {
                            ALogger.LogWarning(string.Format("Malformed inner extra param {0}!", splitparams));
                            continue;
                        }
                        else
                        {
                            bool allowWater = true;
                            bool.TryParse(innerParams[1], out allowWater);
                            AllowWater = allowWater;
                        }
                    }
                }
            }
        }

        public bool CheckFilter(ALocation iterLoc)
        {
            // Locations with PlayerNum 0 or below count as neutral, and any owner number of 1 or
            // more fails.
            if (RequireTileTypeNeutral && iterLoc.PlayerNum >= 1)
            {
                return false;
            }
            // The comparison uses whichever player is current when the filter runs, not when it
            // was parsed.
            if (RequireTileTypeFriendly && iterLoc.PlayerNum != AGame.Instance.GetCurrentPlayerNum())
            {
                return false;
            }

            if (RequireClearTile)
            {
                // A location with no tile passes, as does one whose tile is the special empty tile
                // type.
                AEntityTile tile = iterLoc.GetTile();

                if (tile != null && tile.TypeID != AEntityTile.cSpecialTileEmpty)
                {
                    return false;
                }
            }

            if (RequireNotSettlement)
            {
                AEntityTile tile = iterLoc.GetTile();

                if (tile != null && tile.IsSettlement())
                {
                    return false;
                }
            }

            if (RequireNoUnits)
            {
                // Units on every layer are counted, so a single air unit fails the empty
                // requirement.
                if (iterLoc.GetUnitCount(AGame.cUnitLayerAll) > 0)
                {
                    return false;
                }
            }

            // The empty default means no terrain tag is required. The stored tag went through
            // SanitizeTag during parsing, so it is compared in that form.
            if(!string.IsNullOrEmpty(RequireTerrainTag))
            {
                if(!iterLoc.GetTerrainType().HasTag(RequireTerrainTag))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
