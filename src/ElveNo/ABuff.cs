using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A buff or debuff on game data: a set of modifier entries with a lifetime and an optional
	/// per-turn decay. Loaded from Resources (GameData/Buffs) or created at runtime; saved as ABuffState.
	/// </summary>
	public class ABuff : ScriptableObject
	{
		public string ID;
		public string DisplayName;
		public string IconName;

		public BuffEffectEntry[] Effects = new BuffEffectEntry[0];

		// Scales every effect entry
		public float StrengthModifier = 1.0f;

		// Turns the buff lasts (0: until removed)
		public int Duration;
		// Absolute turn the buff ends (0: never)
		public int ExpirationTurn;
		public int OriginTurn;

		// Change of StrengthModifier per turn, stopping at DecayLimit
		public float Decay;
		public float DecayLimit;
		public int LastAppliedDecayTurn;

		/// <summary>
		/// A buff with a single effect entry.
		/// </summary>
		public static ABuff Create(string buffID, string buffKey, float buffMod, GameDataModifierType buffModType)
		{
			ABuff newBuff = ScriptableObject.CreateInstance<ABuff>();
			newBuff.ID = buffID;
			BuffEffectEntry entry = new BuffEffectEntry();
			entry.Key = buffKey;
			entry.Modifier = buffMod;
			entry.ModifierType = buffModType;
			newBuff.Effects = new BuffEffectEntry[] { entry };
			return newBuff;
		}

		public void SetDecay(float decayPerTurn, float decayLimit, int currentTurn)
		{
			Decay = decayPerTurn;
			DecayLimit = decayLimit;
			LastAppliedDecayTurn = currentTurn;
		}

		/// <summary>
		/// Applies this turn's decay, adding the affected keys; true when the buff has run out.
		/// </summary>
		public bool ApplyDecay(int currentTurn, List<string> keysAffected)
		{
			throw new NotImplementedException("unwritten: ABuff.ApplyDecay");
		}

		public string GetTooltipText()
		{
			throw new NotImplementedException("unwritten: ABuff.GetTooltipText");
		}
	}
}
