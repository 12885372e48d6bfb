/*
 * Per-map-size settings: dimensions, player cap and a start-position type, with a copy constructor
 * that copies every field.
 */
using System;

namespace ElveNo
{
	[Serializable]
	public class ABiomeDataMapSizeInfo
	{
		//-------------------------------------------------------
		// these come from the map size data table 
		public string	SizeID;
		public int		Width;
		public int		Height;
		public int		MaxPlayers;
		/// <summary>
		/// BDSTART_NONE here makes the biome fall back to its own StartPositions setting.
		/// </summary>
		public BiomeDataStartPositionType StartPositionType;

		//-------------------------------------------------------
		public ABiomeDataMapSizeInfo()
		{
		}

		//-------------------------------------------------------
		public ABiomeDataMapSizeInfo(ABiomeDataMapSizeInfo copyFrom)
		{
			SizeID				= copyFrom.SizeID;
			Width				= copyFrom.Width;
			Height				= copyFrom.Height;
			MaxPlayers			= copyFrom.MaxPlayers;
			StartPositionType	= copyFrom.StartPositionType;
		}


	}
}
