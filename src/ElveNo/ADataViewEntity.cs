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
			// The unit's present combat power (0 once it is gone). isOwn: it now belongs to the player whose
			// turn it is (the AI looking at it), so it is no threat.
			isOwn = false;
			AEntity ent = AGame.Instance.FindEntityByID(EntityID, false);
			if (ent == null || ent.IsEliminated())
			{
				return 0f;
			}
			isOwn = AGame.Instance.CurrPlayer != null && ent.PlayerNum == AGame.Instance.CurrPlayer.PlayerNum;
			AEntityCharacter ch = ent.GetComponent<AEntityCharacter>();
			return (ch != null) ? ch.GetCombatPower() : 0f;
		}

		public float GetAirPower()
		{
			// The combat power of an air unit (0 for the other layers)
			AEntity ent = AGame.Instance.FindEntityByID(EntityID, false);
			AEntityCharacter ch = (ent != null && !ent.IsEliminated()) ? ent.GetComponent<AEntityCharacter>() : null;
			if (ch == null || ch.UnitLayer != AGame.cUnitLayerAir)
			{
				return 0f;
			}
			return ch.GetCombatPower();
		}
	}
}
