using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElveNo
{
	/// <summary>
	/// What an AI player knows of the world: seen entities, armies, fronts and outbreak tiles.
	/// </summary>
	[Serializable]
	public class APlayerAIDataView
	{
		public int PlayerNum;
		public int NextFreeFrontID;
		public List<ADataViewEntity> RawEntities = new List<ADataViewEntity>();
		public List<ADataViewArmy> Armies = new List<ADataViewArmy>();
		public List<ADataViewFront> Fronts = new List<ADataViewFront>();
		// Hashes of tile coords with an outbreak
		public HashSet<int> OutbreakTiles = new HashSet<int>();

		// RawEntities by entity ID (rebuilt by SetupEntityDictionary)
		[NonSerialized][XmlIgnore]
		public Dictionary<string, ADataViewEntity> Entities = new Dictionary<string, ADataViewEntity>();

		[NonSerialized][XmlIgnore]
		public APlayerAI PlayerAI;

		public APlayerAIDataView()
		{
		}

		/// <summary>
		/// Copies the saved lists (the lists are new, their entries shared).
		/// </summary>
		public APlayerAIDataView(APlayerAIDataView copyFrom)
		{
			PlayerNum = copyFrom.PlayerNum;
			NextFreeFrontID = copyFrom.NextFreeFrontID;
			RawEntities = new List<ADataViewEntity>(copyFrom.RawEntities);
			Armies = new List<ADataViewArmy>(copyFrom.Armies);
			Fronts = new List<ADataViewFront>(copyFrom.Fronts);
			OutbreakTiles = new HashSet<int>(copyFrom.OutbreakTiles);
			PlayerAI = copyFrom.PlayerAI;
			SetupEntityDictionary();
		}

		public void SetupEntityDictionary()
		{
			Entities = new Dictionary<string, ADataViewEntity>();
			foreach (ADataViewEntity ent in RawEntities)
			{
				if (ent != null && ent.EntityID != null)
				{
					Entities[ent.EntityID] = ent;
				}
			}
		}

		public void RemoveEntity(string entityID)
		{
			ADataViewEntity ent;
			if (Entities.TryGetValue(entityID, out ent))
			{
				Entities.Remove(entityID);
				RawEntities.Remove(ent);
			}
		}
	}
}
