/*
 * Evaluates, pays and describes card requirements read from deck data. Most types parse Req with
 * ACardEffect.SplitOperatorPayload into a key, an operator and a value, then resolve Target to
 * objects, falling back to the player and then the executor. IsMet dispatches on ReqType, and the
 * game-data types go through IsGameDataMet, which can also record matching entities in a per-card,
 * per-player entity buffer. Costs reuse the same payload: GetCost reads it, and PayCost captures
 * undo state for each target before subtracting it. GetDisplayText turns a requirement into a
 * tooltip line, wrapped in red when unmet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A requirement of a card choice or a card prerequisite (from the deck XML). Holds no targets,
	/// so copies of a card share their requirement instances.
	/// </summary>
	[Serializable]
	public class ACardRequirement
	{
		// Entity buffer that requirements with AddToEntityBuffer fill with their matching targets
		public static string cEntityBufferReqTarget = "ReqTarget";

		/// <summary>
		/// Selects which branch of IsMet evaluates this requirement and how Req is read.
		/// </summary>
		public CardRequirementType ReqType;
		/// <summary>
		/// Either an operator payload or a plain tag, player type, tech or relationship name,
		/// depending on ReqType; a leading "-" reverses the tag checks.
		/// </summary>
		public string Req;
		public string Target;
		public string Target2;

		// Counts as a cost (paid when the choice is played)
		public bool IsCost;

		/// <summary>
		/// When set, game-data checks need only one matching target and record each matching entity
		/// in the ReqTarget buffer.
		/// </summary>
		public bool AddToEntityBuffer;
		public string EntityBufferFilterCard;
		public bool OnlyCheckForExecution;
		public bool SkipUntargetedEvaluation;

		// Tooltip display
		public bool Hidden;
		public bool HideIfMet;
		public bool HideIfUnmet;
		public bool ShowAsPercentage;
		public bool SwapTooltipArguments;
		public bool UseAltFormat;
		public bool UseBooleanFormat;
		public bool UseCustomFormat;
		public bool UsePlainFormat;
		public string CustomFormatKey;
		public string TooltipHint;

		/// <summary>
		/// The cost of a cost requirement: its game data key ("ResCoin,GTE,10" costs 10 ResCoin).
		/// </summary>
		public AResourceEntry GetCost(AEntity effectExecutor, APlayer player, GameObject externalTargetObj)
		{
			ACardOperatorInfo opInfo = ACardEffect.SplitOperatorPayload(new AStringWrapper(Req), effectExecutor, player, externalTargetObj, null);
			if (opInfo == null)
			{
				// An unparsable payload yields an entry with an empty ID and count 0, which
				// PayCost treats as no cost.
				return new AResourceEntry("", 0f);
			}
			return new AResourceEntry(opInfo.Data, opInfo.Val);
		}

		/// <summary>
		/// Takes the cost from the requirement's targets (the player when there is no target).
		/// </summary>
		public void PayCost(AEntity effectExecutor, APlayer player, GameObject externalTargetObj, ACard fromCard)
		{
			AResourceEntry cost = GetCost(effectExecutor, player, externalTargetObj);
			if (string.IsNullOrEmpty(cost.ID) || cost.Count == 0f)
			{
				return;
			}
			// Each target with game data pays the full cost, so two targets with a cost of 10 lose
			// 10 each; targets without game data are skipped.
			foreach (GameObject target in GetTargets(effectExecutor, player, externalTargetObj, fromCard))
			{
				AGameData gd = target.GetComponent<AGameData>();
				if (gd != null)
				{
					// Captured before the cost is taken, as the effects capture their targets
					AUndoManager undoManager = AUndoManager.GetUndoManagerForPlayer(player);
					if (undoManager != null)
					{
						undoManager.CaptureUndoStateGameData(gd);
					}
					gd.AdjustBaseValue(cost.ID, -cost.Count, true);
				}
			}
		}

		// The objects the requirement looks at; without a target, the player (or else the executor)
		protected List<GameObject> GetTargets(AEntity effectExecutor, APlayer player, GameObject externalTargetObj, ACard fromCard)
		{
			// Resolution order: the parsed Target, then the player's object, then the executor's
			// object; with none of them, the list is empty and most checks fail.
			List<GameObject> targets = new List<GameObject>();
			ACardTargetInfo info = ACardEffect.SplitTargetInfo(Target, effectExecutor, fromCard, -1, externalTargetObj, player);
			if (info != null)
			{
				targets.AddRange(info.Targets);
			}
			else if (player != null)
			{
				targets.Add(player.gameObject);
			}
			else if (effectExecutor != null)
			{
				targets.Add(effectExecutor.gameObject);
			}
			return targets;
		}

		/// <summary>
		/// Whether the requirement holds for the executor, player and external target. Entities
		/// that meet it go into the card's ReqTarget entity buffer when AddToEntityBuffer is set.
		/// </summary>
		public bool IsMet(AEntity effectExecutor, APlayer player, GameObject externalTargetObj, ACard fromCard, bool tooltipOnly)
		{
			switch (ReqType)
			{
				case CardRequirementType.CR_None:
					return true;

				case CardRequirementType.CR_GameData:
				case CardRequirementType.CR_GameDataAny:
				case CardRequirementType.CR_GameDataTotal:
					return IsGameDataMet(effectExecutor, player, externalTargetObj, fromCard, tooltipOnly);

				case CardRequirementType.CR_EntityTagCount:
				case CardRequirementType.CR_EntityTypeCount:
					{
						// Counts only the player's live entities, by tag or by type ID. For
						// example, three matching entities with a payload operator of GTE and
						// value 2 passes CheckOperator(3).
						ACardOperatorInfo opInfo = ACardEffect.SplitOperatorPayload(new AStringWrapper(Req), effectExecutor, player, externalTargetObj, null);
						if (opInfo == null || player == null)
						{
							return false;
						}
						string key = AGame.SanitizeTag(opInfo.Data);
						int count = 0;
						foreach (AEntity e in player.Entities)
						{
							if (e == null || e.IsRemoved)
							{
								continue;
							}
							if (ReqType == CardRequirementType.CR_EntityTagCount ? e.HasTag(key) : e.TypeID == key)
							{
								count++;
							}
						}
						return opInfo.CheckOperator(count);
					}

				case CardRequirementType.CR_CheckTag:
					{
						// A reversed tag is used as written after the dash, while a plain tag goes
						// through SanitizeTag. Every target must have the tag (or, when reversed,
						// lack it), and no targets at all fails.
						bool reversed = Req.StartsWith("-");
						string tag = reversed ? Req.Substring(1) : AGame.SanitizeTag(Req);
						List<GameObject> targets = GetTargetsOrExecutor(effectExecutor, player, externalTargetObj, fromCard);
						if (targets.Count == 0)
						{
							return false;
						}
						foreach (GameObject t in targets)
						{
							AEntity e = t.GetComponent<AEntity>();
							bool has = e != null && e.HasTag(tag);
							if (has == reversed)
							{
								return false;
							}
						}
						return true;
					}

				case CardRequirementType.CR_Location:
					{
						// "+Tag" the location's terrain or an entity on it has the tag, "-Tag" neither has
						bool reversed = Req.StartsWith("-");
						string tag = reversed ? Req.Substring(1) : AGame.SanitizeTag(Req);
						List<ALocation> locs = GetTargetLocations(effectExecutor, player, externalTargetObj, fromCard);
						if (locs.Count == 0)
						{
							return false;
						}
						foreach (ALocation loc in locs)
						{
							ATerrainType terrain = loc.GetTerrainType();
							bool has = terrain != null && terrain.HasTag(tag) || loc.HasEntityWithTag(tag);
							if (has == reversed)
							{
								return false;
							}
						}
						return true;
					}

				case CardRequirementType.CR_ValidLocation:
					{
						// The payload is parsed before the locations are gathered, and either
						// failing ends the check with false.
						ACardOperatorInfo opInfo = ACardEffect.SplitOperatorPayload(new AStringWrapper(Req), effectExecutor, player, externalTargetObj, null);
						List<ALocation> locs = GetTargetLocations(effectExecutor, player, externalTargetObj, fromCard);
						if (opInfo == null || locs.Count == 0)
						{
							return false;
						}
						if (opInfo.Data != cValidLocationCityDistance)
						{
							ALogger.LogWarningFormat("CR_ValidLocation: unknown check {0}", Req);
							return false;
						}
						foreach (ALocation loc in locs)
						{
							// Distance to the nearest city of any player
							int nearest = int.MaxValue;
							foreach (APlayer p in AGame.Instance.Players)
							{
								foreach (ACity city in p.GetAllCities())
								{
									AEntityTile tile = city.GetTile();
									if (tile != null && tile.CurrentLoc != null)
									{
										nearest = Math.Min(nearest, loc.DistanceTo(tile.CurrentLoc));
									}
								}
							}
							if (!opInfo.CheckOperator(nearest))
							{
								return false;
							}
						}
						return true;
					}

				case CardRequirementType.CR_AI:
					{
						// Null or any value other than a case-insensitive "false" asks for an AI
						// player; "False" asks for a non-AI player.
						bool wantAI = Req == null || !Req.Equals("false", StringComparison.OrdinalIgnoreCase);
						return player != null && (player.PlayerType == APlayerType.PT_AI) == wantAI;
					}

				case CardRequirementType.CR_Player:
					{
						// Req names the player type ("PT_Human", "PT_AI", "PT_Neutral")
						APlayerType wantType;
						// An unparsable name fails the requirement rather than raising an error.
						return player != null && Enum.TryParse(Req, out wantType) && player.PlayerType == wantType;
					}

				case CardRequirementType.CR_Tech:
					return player != null && player.HasResearched(Req);

				case CardRequirementType.CR_DiplomaticRelationship:
					{
						DiplomaticRelationship wanted;
						if (player == null || !Enum.TryParse(Req, out wanted))
						{
							return false;
						}
						List<GameObject> targets = GetTargets(effectExecutor, player, externalTargetObj, fromCard);
						if (targets.Count == 0)
						{
							return false;
						}
						foreach (GameObject t in targets)
						{
							APlayer other = t.GetComponent<APlayer>();
							// Every target must be a player with exactly the wanted relationship;
							// a non-player target fails the whole check.
							if (other == null || player.GetDiplomaticRelationship(other.PlayerNum) != wanted)
							{
								return false;
							}
						}
						return true;
					}

				case CardRequirementType.CR_Locked:
					// A locked requirement is never met.
					return false;
			}
			ALogger.LogWarningFormat("Requirement type {0} ({1}) is not supported", ReqType, Req);
			return false;
		}

		// Key of CR_ValidLocation: distance in tiles to the nearest city
		public static string cValidLocationCityDistance = "BUILDCITY_DISTANCE";

		/// <summary>
		/// Without a Target, only the executor is checked, skipping the player fallback that
		/// GetTargets would pick first.
		/// </summary>
		protected List<GameObject> GetTargetsOrExecutor(AEntity effectExecutor, APlayer player, GameObject externalTargetObj, ACard fromCard)
		{
			if (string.IsNullOrEmpty(Target) && effectExecutor != null)
			{
				return new List<GameObject> { effectExecutor.gameObject };
			}
			return GetTargets(effectExecutor, player, externalTargetObj, fromCard);
		}

		protected List<ALocation> GetTargetLocations(AEntity effectExecutor, APlayer player, GameObject externalTargetObj, ACard fromCard)
		{
			List<ALocation> locs = new List<ALocation>();
			// Each object contributes its own location, or else its entity's current location;
			// objects with neither are dropped.
			foreach (GameObject t in GetTargetsOrExecutor(effectExecutor, player, externalTargetObj, fromCard))
			{
				ALocation loc = t.GetComponent<ALocation>();
				if (loc == null)
				{
					AEntity e = t.GetComponent<AEntity>();
					loc = e != null ? e.CurrentLoc : null;
				}
				if (loc != null)
				{
					locs.Add(loc);
				}
			}
			return locs;
		}

		protected bool IsGameDataMet(AEntity effectExecutor, APlayer player, GameObject externalTargetObj, ACard fromCard, bool tooltipOnly)
		{
			ACardOperatorInfo opInfo = ACardEffect.SplitOperatorPayload(new AStringWrapper(Req), effectExecutor, player, externalTargetObj, null);
			if (opInfo == null)
			{
				ALogger.LogWarningFormat("Requirement {0}: malformed", Req);
				return false;
			}
			List<GameObject> targets = GetTargets(effectExecutor, player, externalTargetObj, fromCard);
			if (targets.Count == 0)
			{
				return false;
			}
			// Total sums the key over all targets, so values 4 and 7 with GTE 10 pass as 11;
			// targets without game data add nothing.
			if (ReqType == CardRequirementType.CR_GameDataTotal)
			{
				float total = 0f;
				foreach (GameObject t in targets)
				{
					AGameData gd = t.GetComponent<AGameData>();
					if (gd != null)
					{
						total += gd.GetFloatValue(opInfo.Data, 0f);
					}
				}
				return opInfo.CheckOperator(total);
			}
			// The buffer name is made unique per card and player, so separate cards or players do
			// not share matches.
			string bufferName = ACard.GetUniqueEntityBufferName(cEntityBufferReqTarget, fromCard, player);
			int metCount = 0;
			foreach (GameObject t in targets)
			{
				AGameData gd = t.GetComponent<AGameData>();
				bool met = gd != null && opInfo.CheckOperator(gd.GetFloatValue(opInfo.Data, 0f));
				if (met)
				{
					metCount++;
					AEntity e = t.GetComponent<AEntity>();
					// Tooltip checks never write to the buffer, so showing a tooltip leaves the
					// played state unchanged.
					if (AddToEntityBuffer && !tooltipOnly && e != null)
					{
						AGame.Instance.AddToEntityBuffer(bufferName, e);
					}
				}
			}
			// CR_GameDataAny and entity buffers need one match; CR_GameData needs all
			if (ReqType == CardRequirementType.CR_GameDataAny || AddToEntityBuffer)
			{
				return metCount > 0;
			}
			return metCount == targets.Count;
		}

		/// <summary>
		/// The requirement as a tooltip line; its custom or hint key when it has one.
		/// </summary>
		public string GetDisplayText(bool isMet)
		{
			string text;
			// Precedence is the custom key (only when UseCustomFormat is set), then the tooltip
			// hint, then generated text.
			if (UseCustomFormat && !string.IsNullOrEmpty(CustomFormatKey))
			{
				text = AStringTable.Instance.GetString(CustomFormatKey);
			}
			else if (!string.IsNullOrEmpty(TooltipHint))
			{
				text = AStringTable.Instance.GetString(TooltipHint);
			}
			else
			{
				// Generated text exists only for game-data types, for example "<display name of
				// ResCoin> GTE 10"; other types show the type and raw Req.
				ACardOperatorInfo opInfo = (ReqType == CardRequirementType.CR_GameData || ReqType == CardRequirementType.CR_GameDataAny || ReqType == CardRequirementType.CR_GameDataTotal)
					? ACardEffect.SplitOperatorPayload(new AStringWrapper(Req), null, null, null, null) : null;
				text = opInfo != null
					? string.Format("{0} {1} {2}", AGame.Instance.GetGameDataDisplayName(opInfo.Data), opInfo.Op, opInfo.Val)
					: string.Format("{0} {1}", ReqType, Req);
			}
			// An unmet requirement is wrapped in rich-text red color tags.
			return isMet ? text : "<color=red>" + text + "</color>";
		}
	}
}
