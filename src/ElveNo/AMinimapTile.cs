using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// One minimap tile's data, packed into an int for a shader; 255 in any byte means none.
    /// </summary>
    public class AMinimapTile {
        public static int NeutralColorIndex = 0;

        //static definition of terrain type indexes w/ associated textureIndex for defining
        //a type bitmap for use in shader
        public static Dictionary<ATerrainType, uint> TerrainTypeIndexes = null;
        protected bool IsSelected = false;

        //some pre-packed indices of player ownership colors and terrain types.
        ALocation Location;
        protected byte SpriteIndex = 255;
        protected byte TerrainTypeIndex = 255;
        protected byte Owner = 255;
        protected byte Army = 255; //can actually be the index of a relative color

        private static List<AEntityCharacter> TempArmyList = new List<AEntityCharacter>();
        
        public AMinimapTile(ALocation loc) {
            Location = loc;
            UpdateTileData();            
        }

        public void UpdateTileData() {
            IsSelected = GetIsTileCoordSelected();
            Owner = GetPlayerIndex();
            SpriteIndex = GetSpriteIndex();
            TerrainTypeIndex = GetTerrainTypeIndex();
            Army = GetArmyOwnerIndex();
        }

        private byte GetPlayerIndex() {
            if (Location.PlayerNum <= 0) {
                return 255; //no owner
            }
            if (AGame.Instance.IsFakeNeutralPlayer(Location.PlayerNum)) {
                return (byte)NeutralColorIndex;
            }

            //city center bias, howdy!
            byte cityIndex = 0;
            AEntityTile tile = Location.GetTile();
            if (tile != null && tile.IsCity()) {
                //city locs get +1 color bias.
                cityIndex = 1;
            }
            APlayer ap = AGame.Instance.GetPlayer(Location.PlayerNum);
            if (ap == null) {
                return 255;
            }
            // Each colour profile uses two slots, the second for cities; e.g. profile 3 gives 6,
            // or 7 for a city.
            return (byte)(((byte)(ap.GetColorProfileIndex() * 2) + cityIndex));
        }

        private byte GetSpriteIndex() {
            //some overlay icons like the capital marker
            return 0;
        }

        /// <summary>
        /// Uses the current player, unlike terrain, which uses the visualized player.
        /// </summary>
        private byte GetArmyOwnerIndex() {
            //PLAYER INVARIANT
            int playerNum = AGame.Instance.GetCurrentPlayerNum();
            
            if (!Location.GetIsRevealed(playerNum) || !Location.GetIsVisible(playerNum)) {
                //hide enemy armies under fog of war
                return 255;
            }
            
            
            // Shared static list, so calls must not overlap.
            Location.GetArmyUnits(AGame.cUnitLayerAll, TempArmyList);
            if (TempArmyList.Count > 0) {
                // Only the first unit decides the colour.
                AEntityCharacter ach = TempArmyList[0];
                APlayer ap = AGame.Instance.GetPlayer(ach.PlayerNum);
                if(ap != null) {
                    return (byte)ap.GetColorProfileIndex();
                }
            }
            return 255;
        }

        private byte GetTerrainTypeIndex() {
            // 255 until the shared terrain index table is filled.
            if (TerrainTypeIndexes == null) {
                return 255;
            }
            //fog of war checks
            // Version for client:
            APlayer ap = AGame.Instance.GetVisualizedPlayer();
            if (ap != null && !Location.GetIsRevealed(ap.PlayerNum)) {
                return 255;
            }
            ATerrainType terrainType = Location.GetTerrainType();
            if (TerrainTypeIndexes.TryGetValue(terrainType, out uint idx)) {
                return (byte) idx;
            }
            return 255;
        }

        public bool GetIsTileCoordSelected() {
            return AInputHandler.Instance.SelectedLocation == Location;
        }

        //Pack selection, player owner, terrain type, and army data into one 32-bit int
        //where: 
        //bit  0    = selected? 0 / 1
        //bits 1-6  = player owner 0-63
        //bits 7-12 = terrain type 0-63
        //bits 13-17= player relative color 0-31
        public uint GetPackedData() {
            // Refreshes before packing, so each call reflects the current state.
            UpdateTileData();
            // Fields are masked before shifting, so 255 becomes 63 for owner and terrain and 31
            // for army, not a distinct none value.
            return (uint)(
                (0)
                | (IsSelected ? 1 : 0)
                | ((Owner & 63) << 1)
                | ((TerrainTypeIndex & 63) << 7)
                | ((Army & 31) << 13)
            );
        }
        
    }
}
