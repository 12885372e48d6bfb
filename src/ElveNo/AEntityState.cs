/*
 * Holds the serializable saved state of one entity and builds a smaller sync record from it.
 * AEntitySyncState copies the entity's identity, location and player number. It gathers the float
 * and string data of the given AGameData into one list. It also sorts a copy of the tags, so two
 * records with the same tags list them in the same order.
 */
using System;
using System.Collections.Generic;

namespace ElveNo
{
	[Serializable]
	public class AEntityState
	{
		public string TypeID;
		public int InstanceID = 0;
		public string PrefabName;
		public string Location;
		public string OriginCoord;
		public int UnitLayer;

		public ADeck Attachments = null; // Attachments can have there own attachments
		public AGameDataState GameDataState;
		public List<string> Tags =new List<string>();

		public int PlayerNum;
		public bool IsRemoved;
		public HashSet<int> TrackedRoadCoords;

		public EntityFaction Faction;

		public ADeck CombatDeck;

		public ATileState TileState;
	}
	[Serializable]
	public class AEntitySyncState
	{
		public string TypeID;
		public int InstanceID;
		public string Location;
		public int PlayerNum;

		public List<string> GameDataExtract = new List<string>();
		
		public List<string> Tags = new List<string>();


		public AEntitySyncState()
		{
		}
		/// <summary>
		/// st, gd and st.Tags must all be non-null, or construction throws.
		/// </summary>
		public AEntitySyncState(AEntityState st, AGameData gd)
		{
			TypeID = st.TypeID;
			InstanceID = st.InstanceID;
			Location = st.Location;
			PlayerNum = st.PlayerNum;
			
			
			GameDataExtract.Clear();
			gd.ExtractFloatData(GameDataExtract,true);
			gd.ExtractStringData(GameDataExtract,true,true);

			Tags.Clear();
			Tags.AddRange(st.Tags);
			Tags.Sort();
		}
	}
}
