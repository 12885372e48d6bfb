using System;
using System.Collections.Generic;
using System.IO;
using ElveNo.Start;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.NewGame
{
    /// <summary>
    /// Jobs on the generated map: terrain heights sculpted from the terrain types, movement range and
    /// paths of a starting unit, a road from a city.
    /// </summary>
    public class MapJobTests
    {
        private static void LaunchSmallGame(int playerCount, string seed)
        {
            HeadlessEngine.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoMapJobs-" + Guid.NewGuid().ToString("N"));
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);
            AMainMenuPanel.Instance.CustomGameButton.onClick.Invoke();
            HeadlessEngine.RunFrame();
            ANewGameSettingsPanel panel = AMainMenuPanel.Instance.NewGameSettingsPanel;
            panel.MapSizeDropdown.value = ABiomeManager.Instance.GetAllMapSizeIDs().IndexOf("Small");
            panel.PlayerCountDropdown.value = panel.PlayerCountDropdown.options.FindIndex(o => o.text == playerCount.ToString());
            panel.MapSeedEntryPanel.text = seed;
            panel.StartButton.onClick.Invoke();
            HeadlessEngine.RunFrame();
            for (int i = 0; i < 20 && AApplicationState.IsGameLoading(); ++i)
            {
                HeadlessEngine.RunFrame();
            }
            Assert.False(AApplicationState.IsGameLoading());
        }

        private static ALocation StartOf(APlayer plr)
        {
            return AMapController.Instance.GetLocation(ABiomeManager.Instance.GetAssignedStartingLocation(plr.PlayerNum));
        }

        /// <summary>
        /// The heightmap value (0..1) at a world position (nearest texel of its chunk).
        /// </summary>
        private static float HeightmapValueAt(Vector3 pos)
        {
            AMeshTerrain terrain = AMeshTerrain.Instance;
            int chunk = terrain.GetTerrainChunkIndex(pos, false, false);
            Vector3 chunkPos = terrain.GetTerrainChunkPos(chunk);
            int res = terrain.GetTerrainData(chunk).heightmapResolution;
            int x = Mathf.RoundToInt((pos.x - chunkPos.x) / terrain.TerrainChunkDimensions.x * (res - 1));
            int z = Mathf.RoundToInt((pos.z - chunkPos.z) / terrain.TerrainChunkDimensions.y * (res - 1));
            return terrain.GetTerrainData(chunk).GetHeights(x, z, 1, 1)[0, 0];
        }

        [Fact]
        public void SculptedHeightsFollowTheGeneratedTerrain()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;

            // One land and one water location, each sculpted (revealed) into the chunk it stands on.
            ALocation land = StartOf(AGame.Instance.Players[0]);
            ALocation water = map.GetAllLocations().Find(loc => loc.TerrainType == "TerrainTypeOcean"
                && loc.TileCoord.Y > 2 && loc.TileCoord.Y < map.Height - 3 && loc.TileCoord.X > 2 && loc.TileCoord.X < map.Width - 3);
            Assert.NotNull(water);
            foreach (ALocation loc in new[] { land, water })
            {
                Vector3 probe = loc.transform.position + new Vector3(map.GetHexInnerRadius() * 0.4f, 0f, 0f);
                int chunk = AMeshTerrain.Instance.GetTerrainChunkIndex(probe, false, false);
                Assert.Equal(0f, HeightmapValueAt(probe));
                AMeshTerrainJob.SetHeights(chunk, loc, true);
                // Inside the hex the heightmap takes the terrain type's height.
                Assert.Equal(loc.GetTerrainType().GetFlatHeight(), HeightmapValueAt(probe), 3);
                // The texels of the neighbours beyond it are not touched.
                ALocation far = map.GetLocation(AMapController.GetTileCoordInDirection(AMapController.GetTileCoordInDirection(loc.TileCoord, 2), 2));
                Assert.Equal(0f, HeightmapValueAt(far.transform.position + new Vector3(map.GetHexInnerRadius() * 0.4f, 0f, 0f)));
            }
            Assert.True(HeightmapValueAt(land.transform.position + new Vector3(map.GetHexInnerRadius() * 0.4f, 0f, 0f))
                > HeightmapValueAt(water.transform.position + new Vector3(map.GetHexInnerRadius() * 0.4f, 0f, 0f)));
        }

        [Fact]
        public void StartingUnitMovementRangeStaysOnLandWithinItsCost()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;
            APlayer human = AGame.Instance.Players[0];
            ALocation start = StartOf(human);
            AEntityCharacter settler = start.Entities.Find(ent => ent.TypeID == "U_SETTLER").GetComponent<AEntityCharacter>();
            foreach (ATileCoord tc in AMapController.GetTileCoordsInArea(start.TileCoord, 6))
            {
                map.GetLocation(tc).SetRevealed(true, human.PlayerNum);
            }

            APathParams pathParams = new APathParams(human.PlayerNum, MovementType.MT_Land, 30f, false, true);
            List<ATileCoord> range = map.GetTileCoordsByMovementCost(settler, start.TileCoord, pathParams);
            Assert.Contains(start.TileCoord, range);
            Assert.True(range.Count > 1);
            foreach (ATileCoord tc in range)
            {
                Assert.True(map.GetLocation(tc).CanMoveToByType(MovementType.MT_Land, human.PlayerNum), tc + " is not land");
                Assert.True(tc.TileDistance(start.TileCoord, true) <= 30);
            }

            // A tile in range is reached by a path within the cost; the movement-type filter round the
            // start holds the same land tiles.
            ATileCoord farthest = range.Find(tc => tc.TileDistance(start.TileCoord, true) == 2);
            float cost;
            List<ATileCoord> path = APathManager.Instance.FindPathImmediate(start.TileCoord, farthest, pathParams, out cost, settler);
            Assert.NotEmpty(path);
            Assert.True(cost <= 30f);
            List<ATileCoord> landAround = map.FindTilesInAreaWithMovementType(start.TileCoord, 1, MovementType.MT_Land, human.PlayerNum);
            Assert.All(landAround, tc => Assert.True(map.GetLocation(tc).CanMoveToByType(MovementType.MT_Land, human.PlayerNum)));
            Assert.Contains(start.TileCoord, landAround);
        }

        [Fact]
        public void RoadFromTheCityToASecondSiteSetsThePathCost()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;
            APlayer human = AGame.Instance.Players[0];
            ALocation from = StartOf(human);
            AEntityCharacter settler = from.Entities.Find(ent => ent.TypeID == "U_SETTLER").GetComponent<AEntityCharacter>();
            foreach (ALocation loc in map.GetAllLocations())
            {
                loc.SetRevealed(true, human.PlayerNum);
                loc.UpdateMoveCostForPlayer(human.PlayerNum);
            }

            // The road runs from the city to the site of a second one, on the same land 6 tiles away.
            APathParams pathParams = new APathParams(human.PlayerNum, MovementType.MT_Land, -1f, false, true);
            pathParams.RespectBorders = false;
            List<ATileCoord> reachable = map.GetTileCoordsByMovementCost(settler, from.TileCoord, pathParams);
            ALocation to = map.GetLocation(reachable.Find(tc => tc.TileDistance(from.TileCoord, true) == 6));
            Assert.NotNull(to);
            float before;
            List<ATileCoord> path = APathManager.Instance.FindPathImmediate(from.TileCoord, to.TileCoord, pathParams, out before);
            Assert.True(path.Count > 1);

            // The road is laid tile by tile along the path, each step on both tiles.
            List<ATileCoord> full = new List<ATileCoord>(path);
            if (!full[0].Equals(from.TileCoord))
            {
                full.Insert(0, from.TileCoord);
            }
            for (int i = 0; i + 1 < full.Count; ++i)
            {
                ALocation a = map.GetLocation(full[i]);
                ALocation b = map.GetLocation(full[i + 1]);
                a.AddRoadOnDir(AMapController.GetDeltaDirection(a.TileCoord, b.TileCoord), from.TileCoord, to.TileCoord);
                b.AddRoadOnDir(AMapController.GetDeltaDirection(b.TileCoord, a.TileCoord), from.TileCoord, to.TileCoord);
            }
            foreach (ATileCoord tc in full)
            {
                map.GetLocation(tc).UpdateRoads(false);
            }
            for (int i = 0; i + 1 < full.Count; ++i)
            {
                Assert.True(map.GetLocation(full[i]).HasRoadTo(full[i + 1]));
                Assert.True(map.GetLocation(full[i + 1]).HasRoadTo(full[i]));
            }

            // The players' move cost tables (what the paths read) take the road's cost at once: the
            // base cost for terrain dearer than the base, half the base otherwise.
            foreach (ATileCoord tc in full)
            {
                ALocation loc = map.GetLocation(tc);
                float terrainCost = loc.GetTerrainType().GetData(ATerrainType.cTerrainMoveCost, 10f) + human.GetTerrainMoveCostAdjust(loc.GetTerrainType());
                Assert.Equal(terrainCost > 10f ? 10f : 5f, human.GetMoveCost(null, tc.GetHashCode()));
            }
            float after;
            APathManager.Instance.FindPathImmediate(from.TileCoord, to.TileCoord, pathParams, out after);
            Assert.NotEqual(before, after);
        }

        [Fact]
        public void RoadSegmentsAndMoveCostFollowTheRoadBits()
        {
            LaunchSmallGame(2, "1234");
            APlayer human = AGame.Instance.Players[0];
            ALocation loc = StartOf(human);
            float plain = loc.GetMoveCost(human.PlayerNum, null, false);

            // Bits alone change nothing until the road is laid; laid, the cost drops at once.
            loc.AddRoadOnDir(2, ATileCoord.MakeInvalid(), ATileCoord.MakeInvalid());
            Assert.Equal(plain, loc.GetMoveCost(human.PlayerNum, null, false));
            loc.UpdateRoads(false);
            Assert.True(loc.GetMoveCost(human.PlayerNum, null, false) < plain || plain <= 2.5f);

            // Taken away, the segment goes and the cost comes back; laying it again without a change is a no-op.
            loc.RemoveRoadOnDir(2);
            loc.UpdateRoads(false);
            Assert.False(loc.HasAnyRoad());
            Assert.Equal(plain, loc.GetMoveCost(human.PlayerNum, null, false));
        }

        [Fact]
        public void EdgesCornersAndHexContainmentAgreeWithTheNeighbours()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;
            ALocation loc = map.GetLocation(new ATileCoord(10, 10));
            for (int dir = 0; dir < 6; dir++)
            {
                ALocation adj = loc.GetAdjacentLocation(dir);
                // The middle of edge dir lies halfway to the neighbour in that direction.
                AEdgeVector3 edge = map.CreateEdgeVector(loc, dir);
                Vector3 mid = (edge.v1 + edge.v2) * 0.5f;
                Vector3 half = (loc.transform.position + adj.transform.position) * 0.5f;
                Assert.True((mid - half).magnitude < 0.01f, "edge " + dir);
                Assert.True((loc.transform.position + AMapController.GetHexEdgeCenterPos(dir) - half).magnitude < 0.01f, "edge centre " + dir);
                // The other location on the edge is that neighbour.
                Assert.Equal(new List<ALocation> { adj }, map.GetOtherLocationsOnEdge(loc, dir));

                // At the counter-clockwise end of the edge, the next edge round (dir1 of this hex) and the
                // edge between the two neighbours (dir2 of the first) start from the same corner.
                ATileCoord tc1, tc2;
                int dir1, dir2;
                map.GetPossibleEdgeMoves(loc.TileCoord, dir, false, out tc1, out tc2, out dir1, out dir2);
                Vector3 corner = edge.v2;
                AEdgeVector3 next = map.CreateEdgeVector(map.GetLocation(tc1), dir1);
                AEdgeVector3 between = map.CreateEdgeVector(map.GetLocation(tc2), dir2);
                Assert.True(Vector3.Distance(corner, next.v1) < 0.01f || Vector3.Distance(corner, next.v2) < 0.01f);
                Assert.True(Vector3.Distance(corner, between.v1) < 0.01f || Vector3.Distance(corner, between.v2) < 0.01f);

                // A point a little beyond the middle of the edge is outside the hex, nearest that edge; a point
                // a little inside is in.
                Vector3 outward = (adj.transform.position - loc.transform.position).normalized;
                float hexFrac, nearest;
                Assert.False(AMeshTerrain.Instance.IsTerrainCoordInLocation(mid + outward * 0.2f, loc, out hexFrac, out nearest));
                Assert.Equal(dir, Mathf.RoundToInt(nearest));
                Assert.True(AMeshTerrain.Instance.IsTerrainCoordInLocation(mid - outward * 0.2f, loc, out hexFrac, out nearest));
            }

            // Across the world's wrap the first column's hex reaches into the last column's.
            ALocation west = map.GetLocation(new ATileCoord(0, 10));
            ALocation east = map.GetLocation(new ATileCoord(map.Width - 1, 10));
            float frac, dirNearest;
            Vector3 towardEast = west.transform.position + new Vector3(-map.GetHexInnerRadius() * 0.5f, 0f, 0f);
            Assert.True(AMeshTerrain.Instance.IsTerrainCoordInLocation(towardEast, west, out frac, out dirNearest));
            Assert.False(AMeshTerrain.Instance.IsTerrainCoordInLocation(towardEast, east, out frac, out dirNearest));
        }

        [Fact]
        public void NearestLocationWithCapacitySkipsOccupiedAndImpassableTiles()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;
            APlayer human = AGame.Instance.Players[0];
            APlayer other = AGame.Instance.Players.Find(plr => plr != human && plr.IsReal());
            ALocation start = StartOf(human);

            // The player's own start takes a new land unit.
            Assert.Equal(start.TileCoord, map.FindNearestLocationWithCapacity(start.TileCoord, human.PlayerNum, 1, MovementType.MT_Land, AGame.cUnitLayerNormal, 5));

            // The other player's start holds its units: the nearest free land beside it is taken instead.
            ALocation otherStart = StartOf(other);
            ATileCoord found = map.FindNearestLocationWithCapacity(otherStart.TileCoord, human.PlayerNum, 1, MovementType.MT_Land, AGame.cUnitLayerNormal, 5);
            Assert.True(found.IsValid());
            Assert.NotEqual(otherStart.TileCoord, found);
            Assert.True(map.GetLocation(found).CanMoveToByType(MovementType.MT_Land, human.PlayerNum));

            // A water unit finds water (or nothing), never land.
            ATileCoord sea = map.FindNearestLocationWithCapacity(start.TileCoord, human.PlayerNum, 1, MovementType.MT_Water, AGame.cUnitLayerNormal, 20);
            if (sea.IsValid())
            {
                Assert.False(map.GetLocation(sea).GetTerrainType().Tags.Contains(ATerrainType.cTerrainTagLand));
            }
        }

        [Fact]
        public void ContiguousNeighbourGroupsJoinAcrossTheLastAndFirstDirection()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;
            ALocation loc = map.GetLocation(new ATileCoord(10, 10));
            List<ATileCoord> controlled = new List<ATileCoord>
            {
                AMapController.GetTileCoordInDirection(loc.TileCoord, 5),
                AMapController.GetTileCoordInDirection(loc.TileCoord, 0),
                AMapController.GetTileCoordInDirection(loc.TileCoord, 3)
            };
            List<List<ALocation>> groups = map.GetContiguousLocationGroups(loc, 0, false, null, "", false, controlled);
            Assert.Equal(2, groups.Count);
            Assert.Contains(groups, g => g.Count == 2 && g[0].TileCoord.Equals(controlled[0]) && g[1].TileCoord.Equals(controlled[1]));
            Assert.Contains(groups, g => g.Count == 1 && g[0].TileCoord.Equals(controlled[2]));
            Assert.Empty(map.GetContiguousLocationGroups(loc, 0, false, null, "", false, new List<ATileCoord>()));
        }
            [Fact]
        public void RevealStateOfEdgesCornersAndThePolarRows()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;
            int plr = AGame.Instance.Players[0].PlayerNum;
            ALocation loc = map.GetLocation(new ATileCoord(20, 20));
            ALocation adj = loc.GetAdjacentLocation(1);
            foreach (ATileCoord tc in AMapController.GetTileCoordsInArea(loc.TileCoord, 2))
            {
                map.GetLocation(tc).SetRevealed(false, plr);
            }

            // Beside a revealed neighbour a hidden location counts as revealed-adjacent, and the
            // revealed one sees an unrevealed edge toward it until it is revealed too.
            adj.SetRevealed(true, plr);
            Assert.False(loc.GetIsRevealed(plr));
            Assert.True(loc.GetIsRevealedAdjacent(plr));
            Assert.True(adj.HasUnrevealedEdge(4, plr));
            loc.SetRevealed(true, plr);
            Assert.False(adj.HasUnrevealedEdge(4, plr));

            // The polar rows count as revealed only when fake reveals are asked for.
            ALocation polar = map.GetLocation(new ATileCoord(20, 0));
            polar.SetRevealed(false, plr);
            Assert.True(polar.IsFakeRevealState());
            Assert.False(polar.GetIsRevealed(plr));
            Assert.True(polar.GetIsRevealed(plr, true));
            Assert.False(loc.IsFakeRevealState());

            // A corner clears as far as the most revealed of its three hexes; the centre keeps its own cover.
            ACloudRevealState corner = ALocation.GetCloudOverlayColor(false, false, true, false, false, false);
            Assert.Equal(0f, corner.FullCoverage);
            Assert.Equal(1f, corner.PartialCoverage);
            Assert.Equal(1f, corner.CenterFullCoverage);
            ACloudRevealState seen = ALocation.GetCloudOverlayColor(true, true, false, false, false, false);
            Assert.Equal(0f, seen.PartialCoverage);
            Assert.Equal(0f, seen.CenterPartialCoverage);
        }

        [Fact]
        public void WorldMapExportsAsAPngOfTheTerrainColours()
        {
            LaunchSmallGame(2, "1234");
            AMapController map = AMapController.Instance;
            AMapToPNGHelper.ExportWorldMapToPNG("Continents", "Complete");
            byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, AMapToPNGHelper.cExportFolder, "Continents_Complete.png"));

            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, png[0..8]);
            Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
            Assert.Equal(map.Width, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(map.Height, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
            int idatLength = (png[33] << 24) | (png[34] << 16) | (png[35] << 8) | png[36];
            Assert.Equal("IDAT", System.Text.Encoding.ASCII.GetString(png, 37, 4));
            byte[] raw;
            using (MemoryStream input = new MemoryStream(png, 41, idatLength))
            using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(input, System.IO.Compression.CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                z.CopyTo(output);
                raw = output.ToArray();
            }
            Assert.Equal((map.Width * 3 + 1) * map.Height, raw.Length);

            // The first pixel of the top row is the north-west tile in its terrain's colour.
            Color color;
            Assert.True(ColorUtility.TryParseHtmlString(map.GetLocation(new ATileCoord(0, map.Height - 1)).GetTerrainType().MapGenColor, out color));
            Assert.Equal((byte)Mathf.RoundToInt(color.r * 255f), raw[1]);
            Assert.Equal((byte)Mathf.RoundToInt(color.g * 255f), raw[2]);
            Assert.Equal((byte)Mathf.RoundToInt(color.b * 255f), raw[3]);
        }
    }
}
