/*
 * Enumerates minimap filters. MFT_End is last, so its value of 9 equals the number of members
 * declared before it.
 */
using System;

namespace ElveNo
{
	// Enum for different minimap filters
	public enum AMinimapFilterType
	{
		MFT_None,
		MFT_Army,
		MFT_Resource,
		MFT_Border,
		MFT_GameplayTile,
		MFT_EconOverlay,
		MFT_ReligionOverlay,
		MFT_ExpansionOverlay,
		MFT_AirOverlay,   
		MFT_End
	}
}
