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
			int turns = currentTurn - LastAppliedDecayTurn;
			if (turns <= 0 || Decay == 0.0f)
			{
				return false;
			}
			LastAppliedDecayTurn = currentTurn;
			StrengthModifier -= Decay * turns;
			bool reachedLimit = false;
			// A positive decay weakens the buff down to DecayLimit, a negative one strengthens it up to it
			if ((Decay > 0.0f && StrengthModifier <= DecayLimit) || (Decay < 0.0f && StrengthModifier >= DecayLimit))
			{
				StrengthModifier = DecayLimit;
				reachedLimit = true;
			}
			foreach (BuffEffectEntry entry in Effects)
			{
				if (!keysAffected.Contains(entry.Key))
				{
					keysAffected.Add(entry.Key);
				}
			}
			// Decayed to nothing: the buff has run out
			return reachedLimit && Mathf.Approximately(StrengthModifier, 0.0f);
		}

		public string GetTooltipText()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(string.IsNullOrEmpty(DisplayName) ? ID : DisplayName);
			if (ExpirationTurn > 0 && AGame.Instance != null)
			{
				sb.AppendFormat(" ({0})", Math.Max(0, ExpirationTurn - AGame.Instance.TurnCount));
			}
			foreach (BuffEffectEntry entry in Effects)
			{
				float mod = entry.Modifier * (StrengthModifier != 0.0f ? StrengthModifier : 1.0f);
				string valText = entry.DisplayAsPercentage ? string.Format("{0}%", mod * 100f) : mod.ToString();
				string keyName = AGame.Instance != null ? AGame.Instance.GetGameDataDisplayName(entry.Key) : entry.Key;
				switch (entry.ModifierType)
				{
					case GameDataModifierType.GDMT_Add:
						sb.AppendFormat("\n{0}{1} {2}", mod >= 0 ? "+" : "", valText, keyName);
						break;
					case GameDataModifierType.GDMT_Multiply:
					case GameDataModifierType.GDMT_BaseMultiply:
						sb.AppendFormat("\nx{0} {1}", valText, keyName);
						break;
					case GameDataModifierType.GDMT_FirstSet:
					case GameDataModifierType.GDMT_FinalSet:
						sb.AppendFormat("\n{0} = {1}", keyName, valText);
						break;
				}
			}
			return sb.ToString();
		}
	}
}
