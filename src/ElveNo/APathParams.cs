/*
 * Holds the options a pathfinding request reads: who moves, by what movement type, how far, and
 * which obstacles may be crossed. Callers build it with a constructor and may then call
 * SetMovement with an army. SetMovement picks the movement type, fills MaxCost from the army's
 * stats and sets crossing flags through SetFlagsForMovement. IsValidMoveDestinationForUnits later
 * uses BlackMapPathAsClear and the amphibious and bombardment flags to judge a target location.
 */
using System.Collections.Generic;

namespace ElveNo
{
	public class APathParams
	{
		/// <summary>
		/// Resets every field to zero, false or MT_Unspecified, overriding the field initializers.
		/// So RespectBorders, BlackMapPathAsClear and AllowPathThroughFriendlies start false here
		/// but true under the other constructors.
		/// </summary>
		public APathParams()
		{
			this.PlayerNum = 0;
			this.MaxCost = 0f;
			this.TransportMoveCost = 0f;
			this.MoveType = MovementType.MT_Unspecified;
			this.TransportMoveType = MovementType.MT_Unspecified;
			this.UseTerrainCost = false;
			this.RespectBorders = false;
			this.IsNonCombatantArmy = false;
			this.BlackMapPathAsClear = false;
			this.LimitEnemyTraversal = false;
			this.AllowPathThroughBlackmap = false;
			this.AllowPathThroughEnemies = false;
			this.AllowPathThroughFriendlies = false;
			this.AllowAmphibiousAssault = false;
			this.AllowNavalBombardment = false;
			this.AllowMultipleTransportRegions = false;
		}

		/// <summary>
		/// Fields not set here keep their initializer values; for example, RespectBorders and
		/// BlackMapPathAsClear stay true.
		/// </summary>
		public APathParams(int plrNum, MovementType mvtType, float maxCost, bool allowPathThroughBlackmap, bool useTerrainCost)
		{
			this.PlayerNum = plrNum;
			this.AllowPathThroughBlackmap = allowPathThroughBlackmap;
			this.UseTerrainCost = useTerrainCost;
			this.MoveType = mvtType;
			this.MaxCost = maxCost;
		}

		/// <summary>
		/// Fields other than PlayerNum and MoveType keep their initializer values, so MaxCost stays
		/// -1 and UseTerrainCost stays true.
		/// </summary>
		public APathParams(int plrNum)
		{
			this.PlayerNum = plrNum;
			this.MoveType = MovementType.MT_Land;
		}

		public void SetMovement(List<AEntityCharacter> army, MovementType armyMoveType = MovementType.MT_None)
		{
			// A null or empty army leaves every field unchanged.
			if (army == null)
			{
				return;
			}
			if (army.Count == 0)
			{
				return;
			}
			if (armyMoveType == MovementType.MT_None)
			{
				armyMoveType = AEntityCharacter.GetArmyMovementType(army);
			}
			this.MoveType = armyMoveType;
			// MoveType is already stored, but for MT_None or MT_Unspecified the cost and flags
			// keep their earlier values.
			if (armyMoveType == MovementType.MT_None || armyMoveType == MovementType.MT_Unspecified)
			{
				return;
			}
			this.UseTerrainCost = (armyMoveType != MovementType.MT_Air);
			if (this.UseTerrainCost)
			{
				this.MaxCost = AEntityCharacter.GetArmyMoveStat(army, false, true);
			}
			else if (AEntityCharacter.HasAllMoveableAirUnits(army))
			{
				// Air armies skip terrain cost. MaxCost takes the air attack range only when
				// HasAllMoveableAirUnits holds; otherwise it is 0.
				this.MaxCost = AEntityCharacter.GetAirArmyAttackRange(army, true, 0f);
			}
			else
			{
				this.MaxCost = 0f;
			}
			this.SetFlagsForMovement(army);
		}

		private void SetFlagsForMovement(List<AEntityCharacter> army)
		{
			this.AllowPathThroughEnemies = true;
			if (this.MoveType != MovementType.MT_Air)
			{
				this.AllowPathThroughBlackmap = true;
				this.LimitEnemyTraversal = true;
			}
			else
			{
				this.AllowPathThroughBlackmap = false;
				this.LimitEnemyTraversal = false;
			}
			// These checks only ever clear RespectBorders or set IsNonCombatantArmy, so earlier
			// values persist when a check fails.
			if (AEntityCharacter.HasTagForAllInGroup(army, AEntityCharacter.cTagEnterPeacefulTerritory, true))
			{
				this.RespectBorders = false;
			}
			if (AEntityCharacter.HasTagForAllInGroup(army, ACombatManager.cTagNonCombatant, true))
			{
				this.IsNonCombatantArmy = true;
			}
			// army[0] exists because SetMovement returns early on an empty list. The water-only
			// flags below are set only for a visualized player.
			if (!AGame.Instance.IsVisualizedPlayer(army[0].PlayerNum))
			{
				return;
			}
			if (this.MoveType == MovementType.MT_ShallowWater || this.MoveType == MovementType.MT_Water)
			{
				this.AllowAmphibiousAssault = AEntityCharacter.HasUnitWithAmphibiousAssaultAbility(army);
				this.AllowNavalBombardment = AEntityCharacter.HasUnitWithNavalBombardmentAbility(army);
			}
		}

		public bool IsValidMoveDestinationForUnits(ALocation moveToLoc, List<AEntityCharacter> movingUnits, out bool isInvalidTerrain)
		{
			isInvalidTerrain = false;
			if (movingUnits == null || movingUnits.Count == 0)
			{
				return false;
			}
			int playerNum = movingUnits[0].GetPlayerNum();
			// An unrevealed location is accepted without group validation while
			// BlackMapPathAsClear holds.
			if (!moveToLoc.GetIsRevealed(playerNum, false) && this.BlackMapPathAsClear)
			{
				return true;
			}
			if (AEntityCharacter.ValidateGroupMove(movingUnits, moveToLoc, true, false, true, false, this.AllowAmphibiousAssault, this.AllowNavalBombardment, false, true) >= MoveResult.MV_Allowed)
			{
				return true;
			}
			// isInvalidTerrain is true only when group validation ran and returned below
			// MV_Allowed.
			isInvalidTerrain = true;
			return false;
		}

		public int PlayerNum = -1;

		public float MaxCost = -1f;

		public float TransportMoveCost;

		public MovementType MoveType = MovementType.MT_None;

		public MovementType TransportMoveType = MovementType.MT_None;

		public bool UseTerrainCost = true;

		public bool RespectBorders = true;

		public bool IsNonCombatantArmy;

		public bool BlackMapPathAsClear = true;

		public bool LimitEnemyTraversal;

		public bool AllowPathThroughBlackmap;

		public bool AllowPathThroughEnemies;

		public bool AllowPathThroughFriendlies = true;

		public bool AllowAmphibiousAssault;

		public bool AllowNavalBombardment;

		public bool AllowMultipleTransportRegions;
	}
}
