/*
 * Tracks where one goods type can be sourced for trade, storing each source coordinate as its hash
 * code in SourceTiles. Adding a coordinate rejects duplicates and then recomputes ComputedCost
 * from the goods' trade value. GetClosestSourceDistance decodes each hash back with
 * ATileCoord.FromHash and finds the smallest tile distance to any of a player's cities.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ElveNo
{
	public class ATradeSource
    {
		public string GoodsID;
		public List<int> SourceTiles = new List<int>();

		protected float DistanceFactor;
		protected float SourceCountFactor;
		public float ComputedCost;
		public int PlayerNum;
		public int SourcePlayer;

		public void AddSourceCoord(ATileCoord useCoord)
		{
			// Duplicates are detected by hash, which relies on each coordinate having a distinct
			// hash that FromHash can turn back into the coordinate.
			int ch = useCoord.GetHashCode();
			if(SourceTiles.Contains(ch))
			{
				ALogger.LogWarning(string.Format("Trade source has duplicate coord {0}", useCoord));
				return;
			}
			SourceTiles.Add(ch);

			RecomputeCost();
		}

		protected void RecomputeCost()
		{
			APlayer player = AGame.Instance.GetPlayer(PlayerNum);
			AGoodsInfo gi = AGoodsManager.Instance.GetInfo(GoodsID);

			float costBase = gi.GetTradeValue();

			// ComputedCost is set to the goods' trade value alone.
			ComputedCost = costBase;
		}
		
		public int GetClosestSourceDistance(APlayer plr)
		{
			// Stays int.MaxValue when there are no source tiles or the player has no cities.
			int minD = int.MaxValue;
			List<ACity> allCities = plr.GetAllCities();
			foreach (int th in SourceTiles)
			{
			    ATileCoord useCoord = ATileCoord.FromHash(th);
			    foreach(ACity c in allCities)
			    {
			        int testDist = c.GetTile().CurrentLoc.TileCoord.TileDistance(useCoord);
			        if(testDist < minD)
			        {
			            minD = testDist;
			        }
			    }
			}
			return minD;
		}

	    public string GetSourceInfoTooltip()
	    {
	        StringBuilder sb = new StringBuilder();
			APlayer player = AGame.Instance.GetPlayer(PlayerNum);

	        AGoodsInfo gi = AGoodsManager.Instance.GetInfo(GoodsID);
	        float costBase = gi.GetTradeValue();

	        string tfCost = AStringTable.Instance.GetString("UI-Tooltip-TradeSourceBaseCost");

	        // The tooltip shows only the base trade value, formatted into the localized string.
	        sb.AppendLine(string.Format(tfCost, costBase));

	        return sb.ToString();
	    }
    }
}
