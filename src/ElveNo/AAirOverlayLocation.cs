using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// One revealed tile's air-overlay state: units grouped by owning player, the
    /// friendly/enemy/mixed state, the border mask and the tooltip text.
    /// </summary>
    public class AAirOverlayLocation
	{
        public AOverlayTileData OverlayTileData;
        public ALocation Location;
        public AirOverlayState OverlayState = AirOverlayState.None;
        public bool IsTargetable = false;
        public string OverlayTooltip;
        /// <summary>
        /// Stays null until the first AddUnit; Create treats null as a tile with no units.
        /// </summary>
        private Dictionary<int, List<AEntityCharacter>> AirUnitsPerPlayer = null;

        public AAirOverlayLocation()
        {
        }

        public AAirOverlayLocation(ALocation loc, bool isTargetable)
        {
            Location = loc;
            SetIsTargetable(isTargetable);
        }

        public AAirOverlayLocation(AEntityCharacter unitToAdd, ALocation loc)
        {
            Location = loc;
            AddUnit(unitToAdd);
        }

        public void SetIsTargetable(bool isTargetable)
        {
            IsTargetable = isTargetable;
        }

        public void AddUnit(AEntityCharacter unitToAdd)
        {
            // Create dictionary if null
            if (AirUnitsPerPlayer == null)
                AirUnitsPerPlayer = new Dictionary<int, List<AEntityCharacter>>();

            // If there exists an entry for the player, add the unit. Otherwise, create a new
            // list for the player id
            int playerNum = unitToAdd.PlayerNum;
            List<AEntityCharacter> unitList;
            if (AirUnitsPerPlayer.TryGetValue(playerNum, out unitList))
            {
                unitList.Add(unitToAdd);
            }
            else
            {
                AirUnitsPerPlayer.Add(playerNum, new List<AEntityCharacter> { unitToAdd });
            }
        }

        /// <summary>
        /// Returns early when the tile is not revealed, has no units, or holds no self, allied,
        /// hostile or war units; in those cases the tooltip keeps its previous value. OverlayState
        /// is written during the relationship check even when that check returns false.
        /// </summary>
        public void Create(int forPlayerIndex)
        {
            // Ensure tile is revealed
            if (Location.GetIsRevealed(forPlayerIndex, false) == false)
                return;

            // Ensure we have units at this location
            if (AirUnitsPerPlayer == null)
                return;

            // Ensure we have the appropriate diplomatic relationship to see this overlay
            if (HasDiplomaticRelationship(forPlayerIndex, out OverlayState) == false)
                return;

            // Gather overlay info
            CreateOverlayTooltip(forPlayerIndex);
        }

        /// <summary>
        /// Call after Create so OverlayState is set; on a fresh instance it is None.
        /// </summary>
        public void CreateOverlayBorders()
        {
            // Create the border mask
            uint edgeMask = (uint)AAirCombatOverlay.Instance.GetBorderEdges(Location, OverlayState);

            // Create overlay data
            OverlayTileData = new AOverlayTileData(edgeMask, OverlayState);
        }

        /// <summary>
        /// Grows the bounds using the west, east, south and north vertices of the hex, which hold
        /// the extreme x and z values; the bounds should start at extreme values so the first tile
        /// sets them.
        /// </summary>
        public void UpdateMinAndMaxPositions(ref Vector3 minPos, ref Vector3 maxPos)
        {
            // Get position
            Vector3 hexPos = Location.transform.position;
            Vector3 northern = AMapController.GetAdjustedHexVertex(hexPos, 0, -1f);
            Vector3 eastern = AMapController.GetAdjustedHexVertex(hexPos, 2, -1f);
            Vector3 southern = AMapController.GetAdjustedHexVertex(hexPos, 3, -1f);
            Vector3 western = AMapController.GetAdjustedHexVertex(hexPos, 5, -1f);

            // Update Position
            if (western.x < minPos.x)
                minPos.x = western.x;

            if (eastern.x > maxPos.x)
                maxPos.x = eastern.x;

            if (southern.z < minPos.z)
                minPos.z = southern.z;

            if (northern.z > maxPos.z)
                maxPos.z = northern.z;
        }

        /// <summary>
        /// AirUnitsPerPlayer must be non-null before this is called. Players whose relationship is
        /// neither self/alliance nor hostile/war do not affect the state, so a tile holding only
        /// such units gives None and false.
        /// </summary>
        public bool HasDiplomaticRelationship(int forPlayerIndex, out AirOverlayState overlayState)
        {
            // Get the local player
            APlayer localPlayer = AGame.Instance.GetPlayer(forPlayerIndex);

            // Check if we have diplomatic relationships
            bool hasFriendly = false;
            bool hasEnemy = false;
            foreach (int playerNum in AirUnitsPerPlayer.Keys)
            {
                // Get if we have a diplomatic relationship
                DiplomaticRelationship diplomaticRelationship = localPlayer.GetDiplomaticRelationship(playerNum);

                // Check friendly
                if (diplomaticRelationship == DiplomaticRelationship.DR_Self ||
                    diplomaticRelationship == DiplomaticRelationship.DR_Alliance)
                {
                    hasFriendly = true;
                }

                // Check hostile
                else if (diplomaticRelationship == DiplomaticRelationship.DR_Hostile ||
                    diplomaticRelationship == DiplomaticRelationship.DR_War)
                {
                    hasEnemy = true;
                }
            }

            // Check what state to display
            if (hasFriendly && !hasEnemy)
            {
                overlayState = AirOverlayState.Friendly;
            }
            else if (hasEnemy && !hasFriendly)
            {
                overlayState = AirOverlayState.Enemy;
            }
            else if (hasFriendly && hasEnemy)
            {
                overlayState = AirOverlayState.Mixed;
            }

            // Nothing
            else
            {
                overlayState = AirOverlayState.None;
            }

            // Return true if we have a diplomatic relationship
            return hasFriendly || hasEnemy;
        }

        /// <summary>
        /// The requesting player's units come first, then the other players in dictionary order;
        /// the requesting player is skipped in the loop so it is not listed twice.
        /// </summary>
        public void CreateOverlayTooltip(int forPlayerIndex)
        {
            // First, we display items for the local player
            StringBuilder sb = new StringBuilder();
            CreatePerPlayerText(ref sb, forPlayerIndex);

            // Loop through all other players
            foreach (int playerNum in AirUnitsPerPlayer.Keys)
            {
                if (playerNum != forPlayerIndex)
                {
                    // Add the information for this player
                    CreatePerPlayerText(ref sb, playerNum);
                }
            }

            // Create tooltip string
            OverlayTooltip = sb.ToString();
        }

        private void CreatePerPlayerText(ref StringBuilder sb, int playerIndex)
        {
            // Get the unit list
            List<AEntityCharacter> playerUnits;
            // Players with no units on this tile add nothing, so the requesting player may be
            // absent from the text.
            if (AirUnitsPerPlayer.TryGetValue(playerIndex, out playerUnits) == false)
                return;

            // Get the player
            APlayer player = AGame.Instance.GetPlayer(playerIndex);

            // Get the diplomacy color
            string diplomacyColor;
            // Always empty, so the nation line has no colour tag in front of it.
            diplomacyColor = "";

            // Get nation name
            string nationName = player.GetNationName( true );

            // Display player information
            sb.Append("<margin-left=0em>");
            sb.AppendLine();
            // The count covers all of the player's units on the tile, including those that the
            // loop below leaves out because they are not in a city.
            sb.AppendLine($"{diplomacyColor}{nationName} - {playerUnits.Count}");
            // TextMeshPro margin tags indent the unit lines under the nation line, then reset the
            // indent for whatever follows.
            sb.Append("<margin-left=1em>");

            // Now loop over all the units for this player
            foreach (AEntityCharacter eChar in playerUnits)
            {
                // Display city location
                AEntityTile tile = eChar.CurrentLoc.GetTile();
                if (tile != null)
                {
                    ACity city = tile.GetCity(false);
                    if (city != null)
                    {
                        // Get the city name
                        string cityName = city.GetDisplayName();

                        // Get display name
                        string unitName = eChar.GetDisplayName();

                        // Append information
                        sb.AppendLine($"{unitName} - {cityName}");
                    }
                }
            }

            // Pad after
            sb.Append("<margin-left=0em>");
        }

        /// <summary>
        /// Returns an empty string rather than null when no tooltip has been built.
        /// </summary>
        public string GetOverlayTooltip()
        {
            if (string.IsNullOrEmpty(OverlayTooltip))
                return "";

            return OverlayTooltip;
        }
    }
}
