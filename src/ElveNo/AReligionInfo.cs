using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElveNo
{
    public class AReligionInfo
    {
        public static string cTextDivider = "|";
        public static char cTextDividerChar = '|';

		public static char cNameOverrideDivider = ':';
		public static char cNameOverrideInternalDivider = ',';

        public static string cNameOverrideTokenEmpty = "EMPTY";

        public static string cCreateReligionStartingBuildingEntity = "B_RELIGION_BIRTHPLACE"; // created by workers using create religion after recipe is valid

        public string ID;
        public string DisplayName;
        public string IconName; // resolved as a package image
        
        // assumes a MorphableEntity type
        public Dictionary<string, string> EntityTypeDisplayNameOverrides = new Dictionary<string, string>();

        /// <summary>
        /// For now we store/restore the religion info into AGameData float TEXT base fields.
        /// </summary>
        public string GetAsText()
		{
            StringBuilder sb = new StringBuilder();
            sb.Append(ID);
            sb.Append(cTextDivider);
            sb.Append(DisplayName);
            sb.Append(cTextDivider);
            sb.Append(IconName);
            sb.Append(cTextDivider);
			// An empty map is written as the EMPTY token, which CreateFromText treats as no
			// overrides.
			if (EntityTypeDisplayNameOverrides.Keys.Count == 0)
            {
                sb.Append(cNameOverrideTokenEmpty);
            }
            else
            {
                bool first = true;
                foreach (string et in EntityTypeDisplayNameOverrides.Keys)
                {
                    // The divider goes only between pairs, so one override writes no ':' at all.
                    if (!first)
					{
                        sb.Append(cNameOverrideDivider);
                    }
                    else
                    {
                        first = false;
                    }
                    // The literal ',' is the same character that CreateFromText splits on through
                    // cNameOverrideInternalDivider.
                    string app = string.Format("{0},{1}", et, EntityTypeDisplayNameOverrides[et]);
                    sb.Append(app);
                }
            }

            return sb.ToString();
		}

        public Sprite LoadSprite()
        {
            return AGame.LoadIcon(IconName);
        }

        public static AReligionInfo CreateFromText(string rawText)
        {
            AReligionInfo newInfo = new AReligionInfo();

            var split = AGame.Split(rawText, cTextDividerChar);
            // Any field count other than four logs a warning and returns a blank info whose ID,
            // name and icon are null.
            if (split.Count != 4)
            {
                ALogger.LogWarning("Malformed input for AReligionInfo.CreateFromText [" + rawText + "]");
                return newInfo;
            }
            newInfo.ID = split[0];
            newInfo.DisplayName = split[1];
            newInfo.IconName = split[2];
            string overrideDispNamesVal = split[3];
            newInfo.EntityTypeDisplayNameOverrides.Clear();
            // An empty fourth field and the EMPTY token both leave the override map empty.
            if (!string.IsNullOrEmpty(overrideDispNamesVal) && overrideDispNamesVal != cNameOverrideTokenEmpty)
            {
                var overrideSplit = AGame.Split(overrideDispNamesVal, cNameOverrideDivider);
                foreach (string overrideSegment in overrideSplit)
                {
                    string entityKey;
                    string dispName;
                    AGame.Split(overrideSegment, cNameOverrideInternalDivider, out entityKey, out dispName);
                    // The first pair for a key wins; later pairs with the same key are logged and
                    // skipped.
                    if(newInfo.EntityTypeDisplayNameOverrides.ContainsKey(entityKey))
                    {
                        ALogger.LogWarning("Duplicate entity key " + entityKey + " in name override table for " + newInfo.ID);
                        continue;
                    }
					newInfo.EntityTypeDisplayNameOverrides.Add(entityKey, dispName);
                }
            }

            return newInfo;
        }

        public bool TryGetReligiousNameOverride(string forEntityType, out string overrideDisplayName)
        {
			if (EntityTypeDisplayNameOverrides.TryGetValue(forEntityType, out overrideDisplayName))
            {
                return true;
			}
            else
            {
                // On a miss the out value is set to an empty string instead of null.
                overrideDisplayName = "";
                return false;
            }

        }
    }
}
