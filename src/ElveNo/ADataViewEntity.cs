using System;

namespace ElveNo
{
	/// <summary>
	/// An entity as the AI last saw it: where and when.
	/// </summary>
	[Serializable]
	public class ADataViewEntity
	{
		public string EntityID;
		public int PlayerNum;
		public ATileCoord KnownPosition;
		public int LastSeen;

		public bool IsValid()
		{
			// The entity still exists and is in play
			AEntity ent = AGame.Instance.FindEntityByID(EntityID, false);
			return ent != null && !ent.IsEliminated();
		}

		public float GetCombatPower(out bool isOwn)
		{
			throw new NotImplementedException("unwritten: ADataViewEntity.GetCombatPower");
		}

		public float GetAirPower()
		{
			throw new NotImplementedException("unwritten: ADataViewEntity.GetAirPower");
		}
	}
}
