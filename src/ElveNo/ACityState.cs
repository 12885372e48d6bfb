/*
 * Holds what a city saves as plain serializable fields: its entity ID, owner number, controlled
 * and linked-town coordinates, trade entries, active needs and queued production IDs.
 */
using System;
using System.Collections.Generic;

namespace ElveNo
{
	/// <summary>
	/// Save form of ACity.
	/// </summary>
	[Serializable]
	public class ACityState
	{
		public string EntityID;
		public int PlayerNum;
		public List<ATileCoord> ControlledLocations = new List<ATileCoord>();
		public List<ATileCoord> LinkedTownLocations = new List<ATileCoord>();
		public List<ATradeEntry> TradeEntries = new List<ATradeEntry>();
		public List<string> ActiveNeeds = new List<string>();
		public List<string> ProductionQueue = new List<string>();
	}
}
