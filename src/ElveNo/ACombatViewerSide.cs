/*
 * Builds and drives one side (attacker or defender) of a combat replay view. Initialize clears the
 * side, fills in the army name and the bonus icons and tooltip from the capture, then replays
 * round 0. UpdateForCombatRound finds or creates a viewer unit for each unit proxy of this side's
 * player and, once per Initialize, places them on the battlefield in a fixed positioning order.
 * Units owns every created card and Walls holds a subset of it; gate, air-animation, reset and
 * completion calls pass on to those cards or the battlefield. Small data holders for delayed
 * effects, projectiles and modifier icons follow.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

namespace ElveNo
{
	public class ACombatViewerSide : MonoBehaviour
	{
		[Header("Given from parent")]
		public ACombatViewerNew				CombatViewer;				// Given from parent.
		public ACombatCapture				CombatCapture;				// Given from parent.

		public GameObject					ParentPanel;				// Given from parent (used to find UI coords for this side).
		public AUILayoutHelper				UILayoutHelper;				// Given from parent.
		public ABattlefieldManager			Battlefield;				// Given from parent.

		[Header("UI Pieces")]
		public GameObject					PortraitsAnchor;			// Container that will hold sized icons of unit types
		public GameObject					ArmyName;
		public GameObject					BonusPanel;
		public GameObject					BonusLabel;
		public GameObject					BonusValue;
		public GameObject					BonusAnchor;				// Parent for bonus icon objects that are created

		// Prefabs
		[Header("Prefabs")]
		public GameObject					PortraitPrefab;				// Portrait size icons that are used to show what unit groups are in this combat.
		public GameObject					UnitCardPrefab;				// Prefab to instantiate when creating a unit icon.

		[Header("Defaults")]
		public float						DefAttackAnimSeconds = 0.85f;

		/// <summary>
		/// The attribute applies only to WallSlotIndices; the slot lists that follow stay visible
		/// in the inspector.
		/// </summary>
		[HideInInspector]
		public List<int>					WallSlotIndices;
		public List<int>					TowerSlotIndices;
		public List<int>					LineSlotIndices;
		public List<int>					RangedSlotIndices;
		public List<int>					AirDefenseSlotIndicies;
		public List<int>					AirFighterSlotIndicies;
		public List<int>					AirBomberSlotIndicies;

		/// <summary>
		/// Owns every card this side creates; DestroyUnitsInList destroys their game objects. Walls
		/// only holds cards that are also in Units, so clearing Walls destroys nothing.
		/// </summary>
		public List<ACombatViewerUnit>		Units					= new List<ACombatViewerUnit>();
		public List<ACombatViewerUnit>		Walls					= new List<ACombatViewerUnit>();
		public List<ACombatViewerUnit>		Towers					= new List<ACombatViewerUnit>();
		public bool							IsAttacker				= false;
		/// <summary>
		/// Cleared by Initialize and set by AssignSlots, so slots are assigned once per Initialize
		/// even though UpdateForCombatRound runs for every round.
		/// </summary>
		bool								AreSlotsAssigned		= false;
		public int							PlayerID;

		public int							NumberOfRows = 0;
		public int							NumberOfCols = 0;

		/// <summary>
		/// Largest column returned by Battlefield.AddUnitToBattlefield. AssignSlots only ever
		/// raises it; it starts at 0.
		/// </summary>
		public int							FurthestColumnFromGap;

		public enum AWallDrawMethod
		{
				WD_AsSingleUnit,
				WD_AsMultipleUnits,
				WD_AsMultipleTiles,
				WD_AsLargeGraphic
		}

		protected AWallDrawMethod			WallDrawMethod;
		/// <summary>
		/// Static, so one debug level is shared by all sides and passed to every new card.
		/// </summary>
		protected static int				cStartingUnitDebugLevel = 0;	// Useful component debug level.

		public bool HasUnits()
		{
			return (Units.Count > 0);
		}

		//! Prepare this side of the combat view for battlefield setup and initializes members
		public void Initialize(ACombatViewerNew combatViewer, ACombatCapture combatCapture, AUILayoutHelper layoutHelper, GameObject parentUIObject, bool isAttacking)
		{
			// Runs first so that a repeated Initialize does not leave cards, bonus icons or
			// portraits from the previous combat.
			DestroyAllUnits();

			CombatViewer = combatViewer;
			UnitCardPrefab = combatViewer.CVUnitPrefab;
			Battlefield = combatViewer.BattlefieldManager;
			CombatCapture = combatCapture;
			UILayoutHelper = layoutHelper;
			ParentPanel = parentUIObject;
			IsAttacker = isAttacking;

			// Only proxies whose PlayerNum equals this ID are shown on this side.
			PlayerID = isAttacking ? CombatCapture.AttackerPlayer : CombatCapture.DefenderPlayer;
			AreSlotsAssigned = false;

			// Army name
			string name = (isAttacking) ? (combatCapture.AttackerArmyName) : (combatCapture.DefenderArmyName);
			// If the name is null or empty, the label keeps whatever text it already had.
			if ((false == string.IsNullOrEmpty(name)) && (ArmyName != null))
			{
				AUIHelpers.SetUIText(ArmyName, name);
			}

			// Set up attack/defense bonus icons (frames and tooltips)
			StringBuilder tooltipSB = new StringBuilder();
			string cTitleLine = (IsAttacker) ? ACombatViewerNew.cAttackTooltip_Title : ACombatViewerNew.cDefenseTooltip_Title;
			tooltipSB.AppendLine(AStringTable.Instance.GetString(cTitleLine));

			// The tactics line goes into both sides' tooltips whenever either value is non-zero.
			// The format receives the attacker value first, then the defender value.
			if ((combatCapture.TacticsValueAttacker != 0) || (combatCapture.TacticsValueDefender != 0))
			{
				string cTactics = AStringTable.Instance.GetString(ACombatViewerNew.cDefenseTooltip_TacticsBonusFormat);
				tooltipSB.AppendFormat(cTactics, combatCapture.TacticsValueAttacker, combatCapture.TacticsValueDefender);
				tooltipSB.AppendLine();
			}

			// 1.0 is the base of the total. The attacker passes it unchanged. The defender adds
			// the terrain, river and fortification results; for example, returns of 0.25, 0 and
			// 0.5 give 1.75.
			float totalBonus = 1.0f;
			if (IsAttacker)
			{
				ACombatViewerNew.AddLeaderIcon(combatCapture, PlayerID, BonusAnchor, CombatViewer.LeaderBonusPrefab);
				ACombatViewerNew.AddTotalBonusAndTooltip(totalBonus, ACombatViewerNew.cAttackBonusText, tooltipSB, BonusPanel, BonusLabel, BonusValue);

				ACombatViewerNew.AddNoBonusIconIfNeeded(BonusAnchor, CombatViewer.NoBonusesPrefab);
			}
			else
			{
				ATerrainType terrain = AMapController.Instance.GetTerrain(combatCapture.TerrainType);
				ACombatViewerNew.AddLeaderIcon(combatCapture, PlayerID, BonusAnchor, CombatViewer.LeaderBonusPrefab);
				totalBonus += ACombatViewerNew.AddTerrainBonusIcon(combatCapture, terrain.ID, ref tooltipSB, BonusAnchor, CombatViewer.BonusPrefab);
				totalBonus += ACombatViewerNew.AddRiverBonusIcon(combatCapture, ref tooltipSB, BonusAnchor, CombatViewer.BonusPrefab);
				totalBonus += ACombatViewerNew.AddFortificationBonus(combatCapture, ref tooltipSB, BonusAnchor, CombatViewer.BonusPrefab);
				ACombatViewerNew.AddTotalBonusAndTooltip(totalBonus, ACombatViewerNew.cDefenseBonusText, tooltipSB, BonusPanel, BonusLabel, BonusValue);

				ACombatViewerNew.AddNoBonusIconIfNeeded(BonusAnchor, CombatViewer.NoBonusesPrefab);
			}

			// Replays round 0 as the first round, which creates and places the cards at once. A
			// capture with no rounds leaves the side empty, with no slots assigned.
			if (combatCapture.Rounds.Count > 0)
			{
				ACombatCaptureRound round = combatCapture.Rounds[0];
				UpdateForCombatRound(round, true, combatViewer.GetCurrentEventID());
			}
		}

		public void CloseBattlefield()
		{
			DestroyAllUnits();
		}

		public void DestroyAllUnits()
		{
			DestroyUnitsInList(Units);
			Walls.Clear();
			Towers.Clear();

			ACombatViewerNew.ClearBonuses(BonusAnchor);

			if (PortraitsAnchor != null)
			{
				// Removes the portraits that CreateFormationAndPortrait put under the anchor.
				// Unity's Destroy takes effect at the end of the frame, so the child loop is not
				// disturbed.
				foreach (Transform child in PortraitsAnchor.transform)
				{
					Destroy(child.gameObject);
				}
			}
		}

		protected void DestroyUnitsInList(List<ACombatViewerUnit> unitList)
		{
			foreach (ACombatViewerUnit unit in unitList)
			{
				// Each card gets Cleanup before its object is destroyed. The list is cleared after
				// the loop because changing a list inside foreach throws.
				unit.Cleanup();
				Destroy(unit.gameObject);
			}
			unitList.Clear();
		}

		public void UpdateForCombatRound(ACombatCaptureRound round, bool isFirstRound, int eventID)
		{
			// Proxies of other players and proxies that are not units are skipped.
			foreach (ACombatProxy proxy in round.Proxies)
			{
				// Only consider unit proxies for this side
				if ( (proxy.ProxyType == ACombatProxyType.Proxy_Unit) && (proxy.PlayerNum == PlayerID) )
				{
					UpdateOrCreateUnit(proxy, isFirstRound, eventID);
				}
			}

			// Runs after the first round's cards exist. A unit that first appears in a later round
			// gets a card, but AssignSlots does not run again.
			if (false == AreSlotsAssigned)
			{
				AssignSlots();
			}
		}

		public ACombatViewerUnit UpdateOrCreateUnit(ACombatProxy unitProxy, bool isFirstRound, int eventID)
		{
			// Only copy 0 is looked up. If the static data is missing, TryGetValue leaves
			// unitStaticData null, and the new card is created with null static data.
			ACombatViewerUnit unitViewer = FindCombatUnit(unitProxy, 0);
			if (unitViewer == null)
			{
				ACombatProxyStaticData unitStaticData;
				CombatCapture.UnitStaticDataDict.TryGetValue(unitProxy.ID, out unitStaticData);

				unitViewer = CreateCombatUnit(unitProxy, 0, 0, unitStaticData);
			}

			unitViewer.UpdateProxy(unitProxy, isFirstRound, eventID);

			return unitViewer;
		}

		// Create a unit from a proxy and add it to the given slot
		private ACombatViewerUnit CreateCombatUnit(ACombatProxy unitProxy, int cloneIndex = 0, float slotColOffset = 0, ACombatProxyStaticData unitStaticData = null, int slotIndex = -1)
		{
			if ((null == Battlefield) || (null == UnitCardPrefab))
			{
				ALogger.LogWarning("CombatSide incorrectly set up (missing Battlefield or CombatUnit prefab");
				return null;
			}

			RawImage viewer = Battlefield.GetBattleOutputImage();
			// Cards are parented to the battlefield's output RawImage, so they share its UI space.
			GameObject unitObj = Instantiate(UnitCardPrefab, viewer.transform);
			unitObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			RectTransform rt = unitObj.GetComponent<RectTransform>();
			if (rt)
			{
				// The pivots mirror each other horizontally: the attacker pivots at 75% of the
				// width and the defender at 25%, both at 25% of the height.
				if (IsAttacker)
				{
					rt.pivot = new Vector2(0.75f, 0.25f);
				}
				else
				{
					rt.pivot = new Vector2(0.25f, 0.25f);
				}
			}

			ACombatViewerUnit cardObj = unitObj.GetComponent<ACombatViewerUnit>();
			cardObj.ParentSide = this;
			cardObj.SetProxy(unitProxy, IsAttacker, cStartingUnitDebugLevel, unitStaticData);
			cardObj.DefAttackAnimSeconds = DefAttackAnimSeconds;
			cardObj.TargetingPrefab = CombatViewer.TargetingArrowPrefab;
			cardObj.DamageFlyoffPrefab = CombatViewer.DamageFlyoffPrefab;
			cardObj.DamageTakenSprite = CombatViewer.DamageTakenSprite;
			// FindCombatUnit matches on proxy ID plus CopyIndex, so clones of one proxy stay
			// separate cards.
			cardObj.CopyIndex = cloneIndex;
			cardObj.SlotColOffset = slotColOffset;

			// Wall cards are also tracked in Walls, which OpenDefensiveGates and
			// CloseDefensiveGates iterate.
			if (cardObj.IsWall)
			{
				Walls.Add(cardObj);
			}

			cardObj.CreateFormationAndPortrait(PortraitsAnchor);

			Units.Add( cardObj );
			return cardObj;
		}

		//! Assign battlefield positions to units that were added
		public void AssignSlots()
		{
			AreSlotsAssigned = true;
			// The total card count is passed with every placement call, whatever the card's group.
			int numUnits = Units.Count;
			bool areThereWalls = (Walls.Count != 0);

			// This list fixes the placement order: walls, towers, ranged, line, then the air and
			// naval slots. A card whose Positioning is not in the list is never placed.
			List<ABattlefieldPositioning> types = new List<ABattlefieldPositioning>();
			types.Add(ABattlefieldPositioning.BP_WallSlot);
			types.Add(ABattlefieldPositioning.BP_TowerSlot);
			types.Add(ABattlefieldPositioning.BP_RangedSlot);
			types.Add(ABattlefieldPositioning.BP_LineSlot);
			types.Add(ABattlefieldPositioning.BP_AirBomberSlot);
			types.Add(ABattlefieldPositioning.BP_AirCombatSlot);
			types.Add(ABattlefieldPositioning.BP_AirDefenseSlot);
			types.Add(ABattlefieldPositioning.BP_NavalBomberSlot);

			foreach(ABattlefieldPositioning type in types)
			{
				List<ACombatViewerUnit> units = new List<ACombatViewerUnit>();
				foreach (ACombatViewerUnit unit in Units)
				{
					if(unit.Positioning == type)
					{
						units.Add(unit);
					}
				}
				if(units.Count > 0)
				{
					// Within one positioning group, cards are placed in the order set by
					// CombatSizeComparer.
					CombatSizeComparer comparer = new CombatSizeComparer();
					units.Sort(comparer);
					foreach (ACombatViewerUnit unit in units)
					{
						int slotCol = Battlefield.AddUnitToBattlefield(unit, numUnits, areThereWalls);
						if (slotCol > FurthestColumnFromGap)
							FurthestColumnFromGap = slotCol;
					}
				}
			}

		}

		public GameObject GetAirAnimationNode()
		{
			if(null != Battlefield)
				return Battlefield.GetAirAnimationNode(IsAttacker);
			return null;
		}

		public Animator GetAirAnimator()
		{
			if(null != Battlefield)
				return Battlefield.GetAirAnimator(IsAttacker);
			return null;
		}

		public bool HasStructures()
		{
			return (Walls.Count > 0) || (Towers.Count > 0);
		}

		// Opens any gates and returns the position of the open gate
		public bool OpenDefensiveGates(float startDelaySeconds, out Vector3 gatePosition)
		{
			// Returns false with a zero vector when no gate opens. If several walls open,
			// gatePosition ends as the last opened wall's position.
			bool gateOpened = false;
			gatePosition = Vector3.zero;

			for (int i = 0; (i < Walls.Count); ++i)
			{
				ACombatViewerUnit unit = Walls[i];

				// The null checks short-circuit, so a wall with no formation or model data is
				// skipped before PerformOpen. Its sound plays with no delay.
				if ((null != unit.Formation) && (null != unit.Formation.MemberModelData) && unit.Formation.PerformOpen(AUnitFormation.cIgnoredEventID, startDelaySeconds, 0.0f, 0.0f, 1.0f))
				{
					gateOpened = true;
					gatePosition = unit.Formation.transform.position;

					unit.PlaySoundEvent(ACombatViewerUnit.cDefaultAttackBegunSoundName, 0, true);
				}
			}

			return gateOpened;
		}

		public void CloseDefensiveGates(float startDelaySeconds)
		{
			for (int i = 0; (i < Walls.Count); ++i)
			{
				ACombatViewerUnit unit = Walls[i];

				if ((null != unit.Formation) && (null != unit.Formation.MemberModelData) && unit.Formation.PerformClose(AUnitFormation.cIgnoredEventID, startDelaySeconds, 0.0f, 0.0f, 1.0f))
				{
					// Unlike opening, the close sound waits startDelaySeconds, matching the close
					// animation's start.
					unit.PlaySoundEvent(ACombatViewerUnit.cDefaultAttackOverSoundName, startDelaySeconds, true);
				}
			}
		}

		public void UpdateWallStatus(ACombatViewerUnit wall, bool isDestroyed)
		{
		}

		/// <summary>
		/// Linear search that returns the first card with the same proxy ID and copy index, or null
		/// if none matches.
		/// </summary>
		public ACombatViewerUnit FindCombatUnit(ACombatProxy proxy, int copyIndex = 0)
		{
			foreach (ACombatViewerUnit card in Units)
			{

				if ((card.UnitProxy.ID == proxy.ID) && (card.CopyIndex == copyIndex))
				{
					return card;
				}
			}
			return null;
		}

		// Combat is complete
		public void CombatComplete()
		{
			foreach (ACombatViewerUnit unit in Units)
			{
				unit.CombatComplete();
			}
		}

		// Returns report to initial state (for interrupt handling)
		public void ResetBattlefield(ACombatCapture combatCapture)
		{
			// Each existing card is reset from round 0 of the new capture. If the capture has no
			// rounds, only the stored capture changes.
			CombatCapture = combatCapture;
			if (CombatCapture.Rounds.Count > 0)
			{
				ACombatCaptureRound round = CombatCapture.Rounds[0];

				foreach (ACombatViewerUnit unit in Units)
				{
					unit.ResetBattlefield(round);
				}
			}
		}

		/// <summary>
		/// Passes the request to the parent viewer; CombatViewer must already be set by Initialize.
		/// </summary>
		public Sprite GetPromotionLevelSprite(int promotionLevel)
		{
			return CombatViewer.GetPromotionLevelSprite(promotionLevel);
		}
	}

	//! Delayed combat effect args.
	public class ACombatViewerDelayedEffect
	{

		/// <summary>
		/// Tells which kind of delayed action the record carries.
		/// </summary>
		public enum EffectPurpose
		{
			Unspecified,
			SpawnEffect,
			ReceiveDamage,
			SpawnProjectile
		}

		public EffectPurpose				Purpose;

		public ACombatCaptureEvent			CombatEvent;
		public ACombatViewerUnit			Target;
		public ACombatViewerUnit			Source;

		public GameObject					UsePrefab;
		public Sprite						UseSprite;

		public float						Duration;
		public float						SpawnTime;

		public float						HealthDmg;
		public float						OrgDmg;

		public bool							Flip;
		public int							EventID;
		public string						ToolTip;
	}

	/// <summary>
	/// Holds the per-flight state of one projectile: its endpoints, last position, velocities, arc
	/// values and elapsed time against its duration.
	/// </summary>
	internal class ACombatProjectile
	{
		public GameObject Projectile;
		public Vector3 StartPosition;
		public Vector3 TargetPosition;
		public Vector3 LastPosition;

		public Vector3 Impulse;

		public float CalculatedGravity;
		public float InitialLateralSpeed;
		public float PeakArcHeightDelta;

		public float ForwardVelocity;
		public float UpVelocity;

		public float DurationSeconds;
		public float ElapsedSeconds;

		/// <summary>
		/// Defaults to the same ignored event ID that the gate calls pass, not to 0.
		/// </summary>
		public int EventID = AUnitFormation.cIgnoredEventID;
	}

	/// <summary>
	/// Pairs a combat modifier proxy with its animated UI element; IsBonus is true unless it is set
	/// otherwise.
	/// </summary>
	public class ACombatModifierIcon
	{
		public ACombatModifierProxy			Proxy;
		public AAnimatedDisplayElement		UIAnimElement;
		public bool							IsBonus = true;
	}
}
