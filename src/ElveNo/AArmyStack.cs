/*
 * Tracks one army stack: a stack ID tied to a map tile, plus AI bookkeeping such as how many turns
 * it has been stuck. While a move is in progress, BeginStackMove records the moving units, and
 * GetUnits, GetArmy and GetFirstUnit answer from that list instead of the map location.
 * CheckForMoveComplete clears the moving state once the command manager has no pending commands
 * for those units, and PostLoad resets it after loading. Most other queries, such as combat power,
 * move cost, pathing, tags and action cards, gather units through those methods and hand them to
 * static helpers on AEntityCharacter, the path manager or the map controller. SplitToEmptyLocation
 * creates a new moving stack on a free adjacent tile. Several methods reuse private non-serialized
 * scratch lists that are cleared and refilled on each call.
 */
using System;
using System.Collections.Generic;

namespace ElveNo
{
	[Serializable]
	public class AArmyStack
	{
		/// <summary>
		/// Tile the stack occupies; when the stack is not moving, unit queries look up the map
		/// location from this coordinate.
		/// </summary>
		public ATileCoord				TileCoord;
		/// <summary>
		/// Key used by the army group controller to find this stack (GetGroupWithStackID), and
		/// printed in log messages.
		/// </summary>
		public int						StackID;

		// ai only.  moved far too few or no tiles for several turns
		public int						StuckTurns;

		// when true, show a shit ton of debug info on this stack
		public bool DebugStack = false;

		// When true, this stack has been removed from the game and both should be ignored and the field cleared
		public bool						HasBeenRemoved = false;

		/// <summary>
		/// Not written to XML. It is set by BeginStackMove, MergeStack and the constructors. It is
		/// cleared when a move completes, in PostLoad, or when a unit query finds it set with an
		/// empty moving list.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public	bool					StackMoving
		{
			get;
			// Only this class changes the flag; other code starts and ends moves through
			// BeginStackMove and CheckForMoveComplete.
			private set;
		}

		// Entities which are currently moving.  Not serialized, it should be empty and StackMoving should be false whenever
		// a map is loaded
		[NonSerialized]
		private	List<AEntityCharacter>	MovingEntities = new List<AEntityCharacter>();

		// No serialization allowed, just random temp lists to reuse
		[NonSerialized]
		private List<AEntityCharacter> TempCanPathArmy = new List<AEntityCharacter>();
		/// <summary>
		/// Scratch list for HasActionCard.
		/// </summary>
		[NonSerialized]
		private List<AEntityCharacter> TempHasActionCardArmy = new List<AEntityCharacter>();
		/// <summary>
		/// Scratch list shared by HasTagOnAny and HasTagParamOnAny; both refill it through
		/// GetUnits.
		/// </summary>
		[NonSerialized]
		private List<AEntityCharacter> TempEvalUnitList = new List<AEntityCharacter>();
		/// <summary>
		/// Scratch list that AddUnitActionsToList clears and passes by ref to GetActionCardsByTag.
		/// </summary>
		[NonSerialized]
		private List<APlayerAIPotentialAction> TempGeneralUnitActionsPotentialList = new List<APlayerAIPotentialAction>();
		/// <summary>
		/// Scratch list for GetAverageHealth.
		/// </summary>
		[NonSerialized]
		private List<AEntityCharacter>	TempAverageHealthUnitList = new List<AEntityCharacter>();
		/// <summary>
		/// Scratch list for GetFirstUnitWithBehavior.
		/// </summary>
		[NonSerialized]
		private List<AEntityCharacter>	TempCheckBehaviorUnitList = new List<AEntityCharacter>();

		//-------------------------------------------------------
		public AArmyStack()
		{
		}

		//-------------------------------------------------------
		public AArmyStack(ATileCoord tileCoord, int stackID, bool isMoving)
		{
			// isMoving sets StackMoving but leaves MovingEntities empty. A caller passing true
			// must fill the list, as SplitToEmptyLocation does; otherwise the next unit query logs
			// a warning and resets the flag.
			TileCoord		= tileCoord;
			StackID			= stackID;
			StackMoving		= isMoving;
		}

		//-------------------------------------------------------
		public AArmyStack(AArmyStack copyFrom)
		{
			// Copies scalar state only. The moving-entity list and the scratch lists start empty,
			// so a copy of a moving stack reports StackMoving with no moving units.
			TileCoord		= copyFrom.TileCoord;
			StackID			= copyFrom.StackID;
			StackMoving		= copyFrom.StackMoving;
			StuckTurns		= copyFrom.StuckTurns;
			DebugStack		= copyFrom.DebugStack;
			HasBeenRemoved	= copyFrom.HasBeenRemoved;
		}

		//-------------------------------------------------------
		public bool ShouldDebugLog()
		{
			// Gate for the verbose per-stack logging used throughout this class.
			if( !DebugStack)
				return false;
			return true;
		}

		//-------------------------------------------------------
		public void BeginStackMove(List<AEntityCharacter> stackEnts)
		{
			// Empty input only logs a warning. The stack is still marked moving with an empty
			// list, which GetUnits and GetFirstUnit later detect and reset.
			if( stackEnts == null || stackEnts.Count == 0)
			{
				ALogger.LogWarningFormat("BeginStackMove called with null / empty stack entities! (stack ID {0})", StackID);
			}

			if( ShouldDebugLog())
			{
				ALogger.LogFormat("Stack {0} BEGIN MOVING", StackID);
			}

			// The list is replaced, not appended to, so any earlier moving set is dropped.
			StackMoving = true;
			MovingEntities.Clear();
			MovingEntities.AddRange(stackEnts);
		}

		//-------------------------------------------------------
		public bool CheckForMoveComplete()
		{

			// Fast path: if the command manager has no queued or pending commands at all, the move
			// is over and the per-entity checks below are skipped.
			if( !ACommandManager.Instance.HasAnyQueuedOrPendingCommands(false, true) )
			{
				if( ShouldDebugLog() )
				{
					ALogger.LogFormat("Stack {0} END MOVING A", StackID);
				}

				StackMoving = false;
				return true;
			}

			// Otherwise, any moving entity that still has queued or pending commands keeps the
			// stack moving. Null entries are ignored.
			foreach( AEntity movingEnt in MovingEntities)
			{
				if( movingEnt == null)
				{
					continue;
				}
				if( ACommandManager.Instance.GetQueuedOrPendingCommandCount(movingEnt.gameObject) > 0)
				{
					return false;
				}

				// An entity that has finished but stands off the stack's tile is only logged; it
				// does not block completion.
				if( !movingEnt.CurrentLoc.TileCoord.IsEqual(TileCoord) )
				{
					// The move has been completed but this entity is in a different destination
					ALogger.LogWarning(string.Format("Stack {0} is done moving but {1} is in tile {2} not {3}", this.StackID, movingEnt, movingEnt.CurrentLoc.TileCoord.ToString(), TileCoord.ToString()));
				}
			}
			
			if( ShouldDebugLog() )
			{
				ALogger.LogFormat("Stack {0} END MOVING B", StackID);
			}

			// Reached when no non-null moving entity has commands left.
			StackMoving = false;
			return true;
		}

		//-------------------------------------------------------
		public AEntityCharacter GetFirstUnit(bool ignoreTransports = false)
		{
			// While moving, the first non-null entry of MovingEntities is returned, or the unit it
			// contains when ignoreTransports is set. A moving flag with an empty list is cleared,
			// and the map lookup below is used instead.
			if( StackMoving )
			{
				// while the stack is moving get any unit
				if( MovingEntities == null || MovingEntities.Count == 0)
				{
					ALogger.LogWarning(string.Format("Stack {0} (ID {1}) thinks it is moving but has no moving entities!  Resetting.", this.TileCoord.ToString(), StackID));
					StackMoving = false;
				}
				else
				{
					foreach( AEntityCharacter movingEnt in MovingEntities)
					{
						if( movingEnt == null )
						{
							continue;
						}

						if( ignoreTransports && movingEnt.IsContaining() )
						{
							return movingEnt.GetContainedUnit();
						}

						return movingEnt;
					}
				}
			}

			// not moving or no moving entities
			ALocation loc = AMapController.Instance.GetLocation(this.TileCoord);
			// Reached when the stack is not moving, when the moving list was empty, or when every
			// moving entry was null. Only the normal unit layer is searched here, whereas GetUnits
			// searches all layers.
			int layer = AGame.cUnitLayerNormal;
			return loc.GetFirstUnit(ignoreTransports, layer);
		}

		//-------------------------------------------------------
		public List<AEntity>	GetEntities(bool ignoreTransports = false)
		{
			// Builds a new list on each call from GetUnits. Transports are swapped for their
			// contained unit when ignoreTransports is true, so the count always matches GetUnits.
			List<AEntity>				retval = new List<AEntity>();
			List<AEntityCharacter>		units = new List<AEntityCharacter>();
			this.GetUnits(units);
			foreach(AEntityCharacter linkChar in units)
			{
				if( ignoreTransports && linkChar.IsContaining())
				{
					AEntityCharacter containedUnit = linkChar.GetContainedUnit();
					retval.Add(containedUnit);
				}
				else
				{
					retval.Add(linkChar);
				}
			}
			return retval;
		}

		//-------------------------------------------------------
		public void GetUnits(List<AEntityCharacter> retval)
		{
			// The caller's list is cleared first, so any earlier contents are discarded.
			retval.Clear();
			// While moving, the result is the non-null moving entities. An empty moving list
			// resets the flag and falls back to the map location.
			if( StackMoving )
			{
				// while the stack is moving just return the things that are moving
				if( MovingEntities == null || MovingEntities.Count == 0)
				{
					ALogger.LogWarning(string.Format("Stack {0} (ID {1}) thinks it is moving but has no moving entities!  Resetting.", this.TileCoord.ToString(), StackID));
					StackMoving = false;
				}
				else
				{
					foreach(AEntityCharacter movingEnt in MovingEntities)
					{
						if( movingEnt == null)
						{
							continue;
						}
						retval.Add(movingEnt);
					}
					return;
				}
			}

			// not moving or no moving entities
			ALocation loc = AMapController.Instance.GetLocation(TileCoord);
			// If the tile cannot be resolved, retval is left empty.
			if( loc == null)
			{
				ALogger.LogWarning(string.Format("Stack at coord {0} could not resolve to a valid location!", TileCoord));
				return;
			}

			// get all the ent inside this location
			loc.GetArmyUnits(AGame.cUnitLayerAll, retval, false);
		}

		//-------------------------------------------------------
		public void GetArmy(List<AEntityCharacter> retval)
		{
			// Unlike GetUnits, the moving branch copies MovingEntities as it stands, and the
			// stationary branch reads the location's GetArmy rather than GetArmyUnits.
			retval.Clear();
			if( StackMoving)
			{
				// while the stack is moving just return the things that are moving
				retval.AddRange(MovingEntities);
				return;
			}

			List<AEntityCharacter> armyList = AMapController.Instance.GetLocation(TileCoord).GetArmy(AGame.cUnitLayerAll, false);
			// A stationary stack with no units on its tile triggers an emergency stop and leaves
			// retval empty.
			if( armyList == null || armyList.Count == 0)
			{
				ALogger.LogWarningFormat("GetArmy for {0} (stack ID {1}) failed to find any units, this is bad!", TileCoord.ToString(), StackID);
				AGame.Instance.EmergencyStop(true, "get army - stack with no units");
				return;
			}
			
			foreach( AEntityCharacter linkChar in armyList)
			{
				if( linkChar == null)
				{
					continue;
				}

				retval.Add(linkChar);
			}
		}

		//-------------------------------------------------------
		public bool ContainsUnit(AEntityCharacter checkUnit)
		{
			// Compares by reference against a fresh GetArmy result, so during a move only the
			// moving entities are matched.
			List<AEntityCharacter>	armyList = new List<AEntityCharacter>();
			GetArmy(armyList);

			foreach( AEntityCharacter curArmyUnit in armyList)
			{
				if( curArmyUnit == checkUnit)
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------
		public AEntityCharacter GetFirstUnitWithBehavior(BehaviorType bt)
		{
			// The behavior enum is mapped to a tag name; the first unit carrying that tag is
			// returned, or null if none does.
			TempCheckBehaviorUnitList.Clear();
			string tagName = APlayerAI.GetBehaviorTag(bt);
			GetUnits(TempCheckBehaviorUnitList);
			foreach(AEntityCharacter curUnit in TempCheckBehaviorUnitList)
			{
				if( curUnit.HasTag(tagName))
				{
					return curUnit;
				}
			}
			return null;
		}

		//-------------------------------------------------------
		public StackCanAttackResult CanAttack(ATileCoord targetCoord)
		{
			// Checks run in order: adjacency (a tile distance above 1 is too far), then each
			// unit's morale, then a group-move validation into the target. The first check that
			// fails decides the result.
			ALocation		targetLoc		= AMapController.Instance.GetLocation(targetCoord);
			if( targetCoord.TileDistance(TileCoord) > 1 )
			{
				return StackCanAttackResult.SCAR_TooFar;
			}

			// Any single unit below half morale blocks the attack. For example, one unit at 0.4
			// returns SCAR_Morale even if the rest are at full morale.
			float			moraleAttackThreshold = 0.5f;
			List<AEntity>	linkEnts		= this.GetEntities();
			if( linkEnts == null)
			{
				return StackCanAttackResult.SCAR_NoEntities;
			}
			foreach(AEntity ent in linkEnts)
			{
				if( ent == null)
				{
					ALogger.LogWarning("CanAttack: null entity in stack " + TileCoord.ToString()+ "!");
					continue;
				}
				if( ent.GetComponent<AEntityCharacter>().GetMoraleFrac(false) < moraleAttackThreshold )
				{
					return StackCanAttackResult.SCAR_Morale;
				}
			}

			AEntityCharacter	paramUnit		= null;
			// If any entity in the stack is carrying another unit, the move validation runs in
			// transport-only mode.
			bool				transportOnly	= this.IsTransporting(out paramUnit);

			// MoveResult is compared by ordinal. Any value at or above MV_BeginCombat, except
			// MV_BeginAirCombat, counts as an attack. MV_Diplomacy maps to its own result, and
			// every other value becomes SCAR_MoveResult.
			MoveResult retval = AEntityCharacter.ValidateGroupMove(
				linkEnts, targetLoc, false
				, false
				, true, true
				, transportOnly
				, true	// allow transports to move into hostiles
				, true, false);

			// retval can also be an error, hideous enum
			if( retval >= MoveResult.MV_BeginCombat 
				&& retval != MoveResult.MV_BeginAirCombat )
			{
				return StackCanAttackResult.SCAR_CanAttack;
			}
			if( retval == MoveResult.MV_Diplomacy)
			{
				return StackCanAttackResult.SCAR_Diplomacy;
			}

			return StackCanAttackResult.SCAR_MoveResult;
		}

		//-------------------------------------------------------
		public void MergeStack(AArmyStack otherStack)
		{
			// Mismatched tiles are only logged, and the merge continues. Only moving state is
			// merged, and otherStack itself is left unchanged.
			if( !TileCoord.IsEqual(otherStack.TileCoord))
			{
				ALogger.LogWarning(string.Format("MergeStack ID {0} in tile {1} is attempting to merge with stack {2} in tile {3}!!!", StackID, TileCoord.ToString(), otherStack.StackID, otherStack.TileCoord.ToString()));
			}

			if( ShouldDebugLog() || otherStack.ShouldDebugLog())
			{
				ALogger.Log(string.Format("Merge stacks ID {0} and {1}", StackID, otherStack.StackID));
			}

			if( otherStack.StackMoving )
			{
				if( ShouldDebugLog() )
				{
					ALogger.LogWarningFormat("Stack {0} IS MOVING AS RESULT OF MERGE FROM STACK {1}", this.StackID, otherStack.StackID);
				}

				// add ents moving on the other stack to this one, and keep it moving
				StackMoving = true;
				// The other stack's moving entities are appended, so if this stack was already
				// moving, both sets are tracked until CheckForMoveComplete.
				MovingEntities.AddRange(otherStack.MovingEntities);
			}
		}

		//-------------------------------------------------------
		public int GetPlayerNum(bool warnIfInvalid = true)
		{
			// The owner is read from the first unit; -1 means no unit could be found.
			AEntity linkEnt = this.GetFirstUnit();
			if( linkEnt == null)
			{
				if( warnIfInvalid)
				{
					ALogger.LogWarningFormat("WTF stack {0} has null or empty entity list", this.StackID);
				}
				return -1;
			}
			return linkEnt.PlayerNum;
		}

		//-------------------------------------------------------
		public bool HasMovesRemaining()
		{
			// Returns true as soon as any unit has a positive move stat. Entities without an
			// AEntityCharacter component are skipped.
			List<AEntity> linkEnts = this.GetEntities();
			foreach(AEntity linkEnt in linkEnts)
			{
				AEntityCharacter linkChar = linkEnt.GetComponent<AEntityCharacter>();
				if( linkChar == null)
				{
					continue;
				}
				if( linkChar.GetMoveStat() > 0.0f)
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------
		public float GetMovePointsRemaining()
		{
			// could be more efficient
			List<AEntityCharacter> army = new List<AEntityCharacter>();
			this.GetArmy(army);
			return AEntityCharacter.GetStackAvailMoves(army);
		}

		//-------------------------------------------------------
		public float GetMoveCostTo(ATileCoord targetCoord, int maxTurnsOfMovement = 1)
		{
			// The first unit is used only to detect an empty stack, which returns 999 instead of a
			// real cost. The actual cost is computed from the whole army.
			AEntityCharacter		fastestUnit = this.GetFirstUnit();
			if( fastestUnit == null)
			{
				ALogger.LogWarning("Stack at " + this.TileCoord.ToString() + " cannot compute cost to move to " + targetCoord.ToString() + ", as it has no entities!");
				return 999.0f;
			}

			List<AEntityCharacter>	army = new List<AEntityCharacter>();
			this.GetArmy(army);

			return AEntityCharacter.GetMoveCostTo(army, targetCoord, maxTurnsOfMovement);
		}


		//-------------------------------------------------------
		public int GetUnitCount()
		{
			// GetEntities is called without expanding transports, so the count equals the GetUnits
			// count.
			List<AEntity> entlist = this.GetEntities();
			if( entlist == null)
			{
				ALogger.LogWarning(string.Format("Army Stack {0} at {1} has null entity list!", StackID, TileCoord.ToString()));
				return 0;
			}

			return entlist.Count;
		}


		//-------------------------------------------------------
		public float GetAverageHealth()
		{
			// comparable with APlayerAIAttackController code
			this.GetUnits(TempAverageHealthUnitList);
			// Mean of each unit's health fraction; an empty stack reports 1.0. Example: units at
			// 0.5 and 1.0 give 0.75.
			float sum = 0.0f;
			int healthAvgCounter = 0;
			foreach (AEntityCharacter thisCharInStack in TempAverageHealthUnitList)
			{
				float healthFrac = thisCharInStack.GetHealthFrac(false);
				sum += healthFrac;
				healthAvgCounter += 1;
			}

			if (healthAvgCounter == 0)
			{
				return 1.0f;
			}
			return sum / healthAvgCounter;
		}


		//-------------------------------------------------------
		public ACard GetActionCard(string cardID, out AEntity actionEnt)
		{
			// Searches with transports replaced by their contained units. Returns the first
			// matching card together with the entity that holds it; both are null when nothing
			// matches.
			List<AEntity> entlist = this.GetEntities(true);
			if( entlist == null)
			{
				ALogger.LogWarning("Cannot get card " + cardID + " from stack " + TileCoord.ToString() + " because it has no entities!");
				actionEnt = null;
				return null;
			}
			foreach( AEntity ent in entlist)
			{
				ACard card = ent.GetActionCard(cardID);
				if( card != null)
				{
					actionEnt = ent;
					return card;
				}
			}
			actionEnt = null;
			return null;
		}

		//-------------------------------------------------------
		public bool GetActionCardsByTag(string tagName, bool includeContained, ref List<APlayerAIPotentialAction> results)
		{
			// Appends to results without clearing it. Deployed entities are skipped, and contained
			// ones are skipped too unless includeContained is true. Returns whether at least one
			// card was added.
			int numCardsAdded = 0;
			List<AEntity> entlist = this.GetEntities(true);
			foreach (AEntity ent in entlist)
			{
				if( ent.IsDeployed())
				{
					// for now this is not supported
					continue;
				}

				if( !includeContained && ent.IsContained())
				{
					continue;
				}

				List<ACard> cardList = ent.GetActionCardsByTag(tagName);
				foreach( ACard card in cardList)
				{
					APlayerAIPotentialAction action = new APlayerAIPotentialAction(card, ent, this);
					results.Add(action);
					numCardsAdded += 1;
				}
			}

			return numCardsAdded > 0;
		}

		//-------------------------------------------------------
		public void AddUnitActionsToList( List<ACard> cardList)
		{
			// Collects cards tagged for AI unit-action use from non-contained units and appends
			// them to cardList, which is not cleared first.
			TempGeneralUnitActionsPotentialList.Clear();
			GetActionCardsByTag( APlayerAI.cCardTagAIUseUnitAction, false, ref TempGeneralUnitActionsPotentialList);
			foreach (APlayerAIPotentialAction tempUnitActionCard in TempGeneralUnitActionsPotentialList)
			{
				List<string> useConditionTags = tempUnitActionCard.Card.CardTags.FindTagsStartingWith(APlayerAI.cCardTagAIUseCondition);
				if( useConditionTags != null)
				{
					foreach(string tag in useConditionTags)
					{
						string tagName;
						string tagParam;
						AGame.Split(tag, '-', out tagName, out tagParam);
						if( tagParam.CompareTo(APlayerAI.cCardTagAIUseActionConditionHealer) == 0)
						{
							float avgHealthFrac = this.GetAverageHealth();
						}
					}
				}
				cardList.Add(tempUnitActionCard.Card);
			}
		}

		//-------------------------------------------------------
		public float EvaluateCombatAgainstUsingOnlyStatsWhichIsHorrible(List<AEntityCharacter> enemyStack, float extraEnemyPower = 0.0f)
		{
			// Ratio of this stack's stat-based power to the enemy's power plus extraEnemyPower;
			// zero enemy power returns 100. Example: 30 against 20 + 10 gives 1.0.
			float		ourPower = this.GetCombatPower();
			float		enemyPower = AEntityCharacter.GetStackCombatPower(enemyStack) + extraEnemyPower;

			if( enemyPower == 0.0f )
			{
				return 100.0f;
			}
			return ourPower / enemyPower;
		}

		//-------------------------------------------------------
		public float GetCombatPower()
		{
			// could be more efficient
			List<AEntityCharacter> army = new List<AEntityCharacter>();
			this.GetArmy(army);

			return AEntityCharacter.GetStackCombatPower(army);
		}

		//-------------------------------------------------------
		public int TurnsSinceSpawned()
		{
			List<AEntityCharacter> army = new List<AEntityCharacter>();
			this.GetArmy(army);
			// Returns the largest per-unit value across the army, or 0 for an empty army.
			int minTurns = 0;
			foreach( AEntityCharacter ent in army)
			{
				int turnsSinceSpawned = ent.TurnsSinceSpawned();
				if( turnsSinceSpawned > minTurns)
				{
					minTurns = turnsSinceSpawned;
				}
			}
			return minTurns;
		}

		//-------------------------------------------------------
		public AArmyGroup GetArmyGroup()
		{
			// The group is found through the first unit's player, whose army group controller is
			// searched by StackID.
			AEntity firstUnit = this.GetFirstUnit();
			AArmyGroupController ourController = firstUnit.GetPlayer().GetComponent<AArmyGroupController>();
			return ourController.GetGroupWithStackID(this.StackID);
		}

		//-------------------------------------------------------
		public bool IsInSameArmyGroup(AEntity otherEnt)
		{
			// Returns false when this stack belongs to no group.
			AArmyGroup armyGroup = this.GetArmyGroup();
			if( armyGroup == null)
			{
				return false;
			}

			return armyGroup.IsEntityInAnyStack(otherEnt);
		}

		//-------------------------------------------------------
		public void PostLoad()
		{
			// Call after loading so the stack starts out not moving, with no leftover moving
			// entities.
			MovingEntities.Clear();
			StackMoving = false;
		}		

		//-------------------------------------------------------
		// when outEntities is non null, results will be added to it
		public bool HasBehavior( BehaviorType bt, List<AEntityCharacter> outEntities)
		{
			// With outEntities null, it returns true on the first tagged unit. Otherwise it clears
			// outEntities and collects every tagged unit.
			List<AEntityCharacter> entsInStack = new List<AEntityCharacter>();
			this.GetArmy(entsInStack);
			string behaviorTag = APlayerAI.GetBehaviorTag(bt);
			if( outEntities != null)
			{
				outEntities.Clear();
			}
			bool hasTag = false;
			foreach( AEntityCharacter eCheck in entsInStack)
			{
				if( eCheck.HasTag(behaviorTag))
				{
					if( outEntities == null)
					{
						// true on the first found, if we don't care about them all
						return true;
					}
					hasTag = true;
					outEntities.Add(eCheck);
				}
			}
			return hasTag;
		}

		//-------------------------------------------------------
		// moves every unit in splitUnits to the same tile (so they are considered a stack with no position change)
		//  if armyGroup is null, split units will be moved into a new army group, add any other stack to it you desire after
		// returns the group parameter, or the new group created if the parameter is null
		// returns null if no units are passed in
		public AArmyGroup SplitToEmptyLocation(List<AEntityCharacter> splitUnits, AArmyGroup armyGroup = null)
		{
			// Steps: pick an adjacent tile that has no units, no army group, and at least one
			// split unit allowed to move there. Then issue a move for every unit allowed onto it.
			// Finally register a new moving stack on that tile, in armyGroup or in a newly created
			// group.
			if( splitUnits == null || splitUnits.Count == 0)
			{
				return null;
			}

			// confirm the get some basic ID stuff and check to ensure all units are in the same stack
			APlayer plr = splitUnits[0].GetPlayer();
			AArmyGroupController controller = plr.GetComponent<AArmyGroupController>();
			if( controller == null)
			{
				ALogger.LogWarning(string.Format("SplitToEmptyLocation - could not find group controller for player {0}", plr.PlayerNum));
				return null;
			}

			// find the empty location
			List<ALocation>		adjacentLoc = AMapController.Instance.GetAdjacentLocations(TileCoord);
			ALocation			emptyLoc = null;
			// Every adjacent tile is checked without leaving the outer loop, so the last
			// qualifying tile in GetAdjacentLocations order wins. The inner break only ends the
			// unit check for that tile.
			foreach( ALocation thisLoc in adjacentLoc)
			{
				List<AEntityCharacter> thisArmy = thisLoc.GetArmy(AGame.cUnitLayerAll, false);
				if( thisArmy != null && thisArmy.Count > 0)
				{
					// there is a unit here
					continue;
				}

				if( controller.FindGroup( thisLoc.TileCoord) != null)
				{
					// already an army group there
					continue;
				}

				foreach(AEntityCharacter splitUnit in splitUnits)
				{
					if( splitUnit == null)
					{
						ALogger.LogWarning("SplitToEmptyLocation had null ent in splitUnits");
						continue;
					}

					// could make sure they can all go there instead of just one!
					if( splitUnit.CanMoveTo(thisLoc, false, true) == MoveResult.MV_Allowed)
					{
						emptyLoc = thisLoc;
						break;
					}
				}
			}

			if( emptyLoc == null)
			{
				return null;
			}

			// found a place worth going!  

			// make the list of units that can move
			List<AEntity>				moveEnts = new List<AEntity>();
			// Only units allowed onto the chosen tile get the move command, and only those are
			// listed as moving in the new stack below.
			foreach(AEntityCharacter splitUnit in splitUnits)
			{
				if( splitUnit == null)
				{
					continue;
				}

				if( splitUnit.CanMoveTo(emptyLoc, false, true) == MoveResult.MV_Allowed)
				{
					moveEnts.Add(splitUnit);
				}
			}
			if(  moveEnts.Count == 0)
			{
				ALogger.LogWarning("Attempting to split stack to " + emptyLoc.TileCoord.ToString() + " but no units could move there");
				return null;
			}

			// only Ai authority should ever do this
			if( ANetworkManager.CheckHasAIAuthority())
			{
				// The move command is issued only where this peer has AI authority; the stack and
				// group bookkeeping below runs either way.
				ACommandManager.Instance.CommandMoveTo(moveEnts, emptyLoc, true, false, false, true, false, plr.PlayerNum);
			}


			// we will squish down to our new spot
			ResetStuck();

			// With no group supplied, a new one is created at the target tile and delayed one
			// turn. It takes the old group's home coordinate when the old group can be found.
			if( armyGroup == null)
			{
				AArmyGroup oldGroup = GetArmyGroup();

				AArmyGroup newGroup = controller.CreateGroup(emptyLoc.TileCoord);
				newGroup.DelayTurns = 1;
				if( oldGroup == null)
				{
					ALogger.LogWarning(string.Format("SplitToEmptyLocation - could not get army group! plr {0}", plr.PlayerNum));
				}
				else
				{
					newGroup.HomeCoord = oldGroup.HomeCoord;
				}
				armyGroup = newGroup;
			}
			
			// The new stack starts out moving, with the moved units listed directly, so its unit
			// queries report them until CheckForMoveComplete ends the move.
			AArmyStack newStack = new AArmyStack(emptyLoc.TileCoord, AGame.Instance.ClaimNextFreeStackID(), true);
			foreach(AEntityCharacter moveUnit in moveEnts)
			{
				newStack.MovingEntities.Add(moveUnit);
			}
			armyGroup.AddStack(newStack);
			// Applied to both new and passed-in groups, so a freshly created group ends with a
			// delay of 2.
			armyGroup.DelayTurns += 1;

			return armyGroup;
		}

		//-------------------------------------------------------
		public void ResetStuck()
		{
			StuckTurns = 0;
		}

		//-------------------------------------------------------
		public void AdjustStuck(int delta)
		{
			++ StuckTurns;
		}

		//-------------------------------------------------------
		public bool IsBadlyStuck(bool allowAutoReset)
		{
			// severely stuck doesnt try combat, but will do stuff that results in better positioning
			int severelyStuckThreshold = 3;
			// With auto-reset, 7 or more stuck turns clear the counter and report not stuck;
			// otherwise 3 or more reports badly stuck. Example: 5 turns gives true; 7 with
			// allowAutoReset gives false and resets the count to 0; 7 without it gives true.
			int damnStuckThreshold = 7;

			if( allowAutoReset && StuckTurns >= damnStuckThreshold)
			{
				// not stuck any more!
				ResetStuck();
				return false;
			}

			if( StuckTurns >= severelyStuckThreshold)
			{
				return true;
			}

			return false;
		}

		//-------------------------------------------------------
		public bool CanPathTo(ATileCoord targetCoord, bool allowFriendlies, bool allowBlackmap)
		{
			// Immediate path check from the stack's tile, using path params built from the whole
			// army. Enemies always block; friendlies and blackmap follow the arguments.
			TempCanPathArmy.Clear();
			GetArmy(TempCanPathArmy);

			APathParams		pathParams		= AEntityCharacter.GeneratePathParams(TempCanPathArmy, -1.0f, false);
			pathParams.AllowPathThroughEnemies	= false;
			pathParams.AllowPathThroughFriendlies	= allowFriendlies;
			pathParams.AllowPathThroughBlackmap		= allowBlackmap;
			return APathManager.Instance.CanPathImmediate(TileCoord, targetCoord, pathParams);
		}

		//-------------------------------------------------------
		public bool CanGetCloseTo(ATileCoord targetCoord, int checkRadius, Dictionary<int, float> pathResults)
		{
			// Keys are tile hashes of reachable tiles, and values are not read. Returns true if
			// any reachable tile lies within checkRadius of the target.
			foreach(int pathHash in pathResults.Keys)
			{
				ATileCoord pathCoord = ATileCoord.FromHash(pathHash);
				int dist = pathCoord.TileDistance(targetCoord);
				if( dist <= checkRadius)
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------
		public bool CanGetCloseTo(ATileCoord targetCoord, int checkRadius, int turnsOfMovement, out Dictionary<int, float> pathResults)
		{
			// THIS COULD BE SUPER SLOW BTW
			TempCanPathArmy.Clear();
			GetArmy(TempCanPathArmy);

			// The cost budget is the least moveable unit's max move stat times turnsOfMovement
			// (e.g. 4 × 2 turns = 8). The distance field is grown from that unit's tile and handed
			// back through pathResults for reuse with the other overload.
			AEntityCharacter leastMoveableUnit = AEntityCharacter.GetLeastMoveableUnit(TempCanPathArmy, true);
			if( leastMoveableUnit == null)
			{
				ALogger.LogWarning(string.Format("could not find least moveable unit for stack {0} at {1}, checking coord {2}", StackID, TileCoord, targetCoord));
				pathResults = null;
				return false;
			}
			float maxCost = leastMoveableUnit.GetMoveStatMax() * turnsOfMovement;
			APlayer plr = this.GetFirstUnit().GetPlayer();

			APathParams		pathParams		= AEntityCharacter.GeneratePathParams(TempCanPathArmy, maxCost, true);
			pathParams.AllowPathThroughEnemies	= false;
			pathParams.AllowPathThroughFriendlies	= true;
			pathParams.AllowPathThroughBlackmap		= false;
			// When the player has the transport-load ability, paths may cross transport regions at
			// an added cost of 20.
			if( plr.GetComponent<AGameData>().GetFloatValueAsBool(APlayer.cTransportLoadAbilityUnlocked))
			{
				// load might be able to reach on two turns
				pathParams.AllowMultipleTransportRegions = true;
				pathParams.TransportMoveCost = 20.0f;
				pathParams.TransportMoveType = plr.GetTransportLoadType();
			}

			Dictionary<int, float> results = APathManager.Instance.FindPathingDistanceField(TempCanPathArmy, leastMoveableUnit.CurrentLoc.TileCoord, pathParams);
			pathResults = results;
			return CanGetCloseTo(targetCoord, checkRadius, results);
		}

		//-------------------------------------------------------
		public bool IsTransporting(out AEntityCharacter transportRep)
		{
			// transportRep is the first entity found that contains another unit, or null if there
			// is none.
			List<AEntity> entsInStack = this.GetEntities();
			foreach(AEntity ent in entsInStack)
			{
				if( ent.IsContaining())
				{
					transportRep = ent.GetComponent<AEntityCharacter>();
					return true;
				}
			}
			transportRep = null;
			return false;
		}


		//-------------------------------------------------------
		public ALocation GetLocation()
		{
			return AMapController.Instance.GetLocation(this.TileCoord);			
		}

		//-------------------------------------------------------
		public AEntityTile GetTile()
		{
			// Returns null when the stack's tile has no location.
			ALocation loc = GetLocation();
			if( loc == null)
			{
				return null;
			}
			return loc.GetTile();
		}

		//-------------------------------------------------------
		public int GetNeutralSubtype()
		{
			// neutral subtype is set on the ents (EM_ Card tag) so we are fine assuming all neutrals in the stack have
			//  the same type
			AEntityCharacter ent = this.GetFirstUnit(true);
			// Read from the first unit with transports expanded; 0 for an empty stack.
			if( ent == null)
			{
				return 0;
			}
			return ent.GetNeutralSubtype();
		}
		//-------------------------------------------------------
		public bool HasActionCard(string cardName)
		{
			// True if any unit from GetUnits holds the named action card.
			GetUnits(TempHasActionCardArmy);
			foreach( AEntityCharacter ent in TempHasActionCardArmy)
			{
				if( ent.HasActionCard(cardName))
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------
		public bool HasTagOnAny(string tagName)
		{
			// True if any unit from GetUnits has the tag.
			GetUnits(TempEvalUnitList);
			foreach(AEntityCharacter ent in TempEvalUnitList)
			{
				if( ent.HasTag(tagName))
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------
		public bool HasTagParamOnAny(string tagRoot, out string tagParamVal)
		{
			// Stops at the first unit with any tag starting with tagRoot and returns its parsed
			// parameter; otherwise tagParamVal is an empty string.
			GetUnits(TempEvalUnitList);
			foreach(AEntityCharacter ent in TempEvalUnitList)
			{
				List<string> barbMorale = ent.TagDict.FindTagsStartingWith(tagRoot);
				foreach( string morale in barbMorale)
				{
					tagParamVal = ent.TagDict.ParseTagAsParam(tagRoot);
					return true;
				}
			}
			tagParamVal = "";
			return false;
		}

	}
}
