/*
 * Holds one resource amount (ID and Count) with an optional conversion target (ConvertToID,
 * ConvertToAmount) and a source label. Each constructor fills a different subset of these fields
 * and leaves the rest at their defaults. The copy constructor copies all six fields. ToString
 * builds a debug line, and GetDisplayWithMarkup and GetDisplay build the text, icon and number
 * shown in the UI.
 */
using System.Diagnostics;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The debugger shows ID, conversion type and count, for example "Wood RCT_None (3)".
    /// </summary>
    [DebuggerDisplay("{ID} {ConvType} ({Count})")]
    public class AResourceEntry
    {
        public string ID;
        public float Count;
        public ResourceConversionType ConvType; // for displaying the UI
        public string ConvertToID;
        public float ConvertToAmount;
        public string Source;

        /// <summary>
        /// Only ID and Count are set; conversion fields and Source stay null or 0.
        /// </summary>
        public AResourceEntry(string resID, float resCount)
        {
            ID = resID;
            Count = resCount;
            ConvType = ResourceConversionType.RCT_None;
        }

        public AResourceEntry(string resID, float resCount, ResourceConversionType conv, string sourceInfo)
        {
            ID = resID;
            Count = resCount;
            ConvType = conv;
            Source = sourceInfo;
        }

        /// <summary>
        /// This is the only constructor that sets the conversion target, and it leaves Source null.
        /// </summary>
        public AResourceEntry(string resID, float resCount, string convertID, float convertAmount, ResourceConversionType conv)
        {
            ID = resID;
            Count = resCount;
            ConvType = conv;
            ConvertToID = convertID;
            ConvertToAmount = convertAmount;
        }

        public AResourceEntry(AResourceEntry copyFrom)
        {
            ID = copyFrom.ID;
            Count = copyFrom.Count;
            ConvType = copyFrom.ConvType;
            ConvertToID = copyFrom.ConvertToID;
            ConvertToAmount = copyFrom.ConvertToAmount;
            Source = copyFrom.Source;
        }

        public override string ToString()
        {
            string dispName = AGame.Instance.GetGameDataDisplayName(ID);
            string iconRes = AGame.Instance.GetOptionalIconName(ID);
            if (!string.IsNullOrEmpty(iconRes))
            {
                dispName = iconRes + " " + dispName;
            }
            string convText = "";
            // The conversion part is added only for a type other than RCT_None. For example, Count
            // 3 with amount 2 and target X gives "3 name(T: 2 X) source".
            if (ConvType != ResourceConversionType.RCT_None)
            {
                convText = string.Format("({0}: {1} {2})", ConvType.ToString(), ConvertToAmount, ConvertToID);
            }
            return string.Format("{0} {1}{2} {3}", Count, dispName, convText, Source);
        }

		public string GetDisplayWithMarkup(bool showName = true)
		{
			// The sprite tag names the icon as "Icon" followed by the ID, whatever showName is.
			string countWithIcon = string.Format("<sprite name=\"Icon{0}\">", ID);
			if (showName)
			{
				string dispName = AGame.Instance.GetGameDataDisplayName(ID);
				return string.Format("{0} {1} {2}", Count, countWithIcon, dispName);
			}
			else
			{
				return string.Format("{0} {1}", Count, countWithIcon);
			}
		}

        public void GetDisplay(bool showName, out string rewardTextWithMarkup, out Sprite resourceTypeSprite, out string rewardValueText)
        {
            rewardTextWithMarkup = GetDisplayWithMarkup(showName);
            resourceTypeSprite = AGame.LoadIcon(ID);
            // "0.##" keeps at most two decimals, so 3 shows as "3", 2.5 as "2.5" and 1.257 as
            // "1.26".
            rewardValueText = string.Format("{0:0.##}", Count);
        }

	}

}
