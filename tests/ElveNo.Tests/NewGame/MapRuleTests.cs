using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.NewGame
{
    /// <summary>
    /// Rules the map and the new game rest on: hex adjacency (with the horizontal wrap and the top and
    /// bottom rows), directions, areas and name tables.
    /// </summary>
    public class MapRuleTests
    {
        private static AMapController MakeMap(int width, int height)
        {
            HeadlessEngine.Reset();
            GameObject mapObj = new GameObject("Map");
            AMapController map = mapObj.AddComponent<AMapController>();
            map.Width = width;
            map.Height = height;
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    map.CreateLocation(new ATileCoord(x, y));
                }
            }
            return map;
        }

        [Fact]
        public void NeighboursWrapAcrossTheColumnsButNotTheRows()
        {
            AMapController map = MakeMap(10, 8);

            // Inside the map: six neighbours, each one tile away and each the other's neighbour.
            ATileCoord inner = new ATileCoord(4, 3);
            List<ATileCoord> adj = AMapController.GetAdjacentCoords(inner);
            Assert.Equal(6, new HashSet<ATileCoord>(adj).Count);
            foreach (ATileCoord tc in adj)
            {
                Assert.Equal(1, inner.TileDistance(tc, true));
                Assert.Contains(inner, AMapController.GetAdjacentCoords(tc));
            }

            // The first column's western neighbours are in the last column.
            List<ALocation> west = map.GetAdjacentLocations(new ATileCoord(0, 3));
            Assert.Equal(6, west.Count);
            Assert.Contains(west, loc => loc.TileCoord.X == 9);
            Assert.Equal(1, new ATileCoord(0, 3).TileDistance(new ATileCoord(9, 3), true));
            Assert.Equal(9, new ATileCoord(0, 3).TileDistance(new ATileCoord(9, 3), false));

            // The top and bottom rows have no neighbours beyond the map.
            Assert.True(map.GetAdjacentLocations(new ATileCoord(4, 0)).Count < 6);
            Assert.True(map.GetAdjacentLocations(new ATileCoord(5, 7)).Count < 6);
            Assert.DoesNotContain(map.GetAdjacentLocations(new ATileCoord(5, 7)), loc => loc.TileCoord.Y > 7);
        }

        [Fact]
        public void DirectionsAndAreasAgreeWithAdjacency()
        {
            MakeMap(10, 8);
            foreach (ATileCoord from in new[] { new ATileCoord(4, 3), new ATileCoord(5, 3), new ATileCoord(0, 4), new ATileCoord(9, 4) })
            {
                for (int dir = 0; dir < 6; ++dir)
                {
                    ATileCoord to = AMapController.GetTileCoordInDirection(from, dir);
                    Assert.Contains(to, AMapController.GetAdjacentCoords(from));
                    Assert.Equal(dir, AMapController.GetDeltaDirection(from, to));
                }
                Assert.Equal(-1, AMapController.GetDeltaDirection(from, from));
            }

            // An area of radius r holds 1 + 3r(r+1) hexes, all within r, none twice.
            List<ATileCoord> area = AMapController.GetTileCoordsInArea(new ATileCoord(5, 4), 2);
            Assert.Equal(19, area.Count);
            Assert.Equal(19, new HashSet<ATileCoord>(area).Count);
            Assert.All(area, tc => Assert.True(tc.TileDistance(new ATileCoord(5, 4), true) <= 2));
            // Rows outside the map are left out of an area at the edge.
            Assert.True(AMapController.GetTileCoordsInArea(new ATileCoord(5, 0), 2).Count < 19);
        }

        [Fact]
        public void WorldPositionsRoundTripToTheirTiles()
        {
            AMapController map = MakeMap(10, 8);
            foreach (ALocation loc in map.GetAllLocations())
            {
                float fx;
                float fy;
                Assert.Equal(loc.TileCoord, map.GetTileCoordFromWorldPos(map.GetWorldPos(loc.TileCoord), out fx, out fy));
            }
        }

        [Fact]
        public void NameTablesHandOutTheLeastUsedNamesFirst()
        {
            AEntityNameTable table = new AEntityNameTable();
            table.Init("CITIES", NameTableType.NTT_City, new List<string> { "Ash", "Birch", "Cedar" });
            System.Random rand = new System.Random(3);

            HashSet<string> firstRound = new HashSet<string> { table.ChooseName(rand), table.ChooseName(rand), table.ChooseName(rand) };
            Assert.Equal(3, firstRound.Count);
            Assert.Contains(table.ChooseName(rand), firstRound);
            Assert.Equal(4, table.UsageCounts[0] + table.UsageCounts[1] + table.UsageCounts[2]);

            AEntityNameTable empty = new AEntityNameTable();
            empty.Init("EMPTY", NameTableType.NTT_Town, null);
            Assert.Null(empty.ChooseName(rand));
        }
    }
}
