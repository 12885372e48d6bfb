/*
 * Records a road direction between two map locations given by hash, and checks that both ends
 * still exist and are road anchors. An end counts as an anchor when its tile or that tile's
 * improvement carries the road-anchor tag, or when the tile is a town. excludeEnt lets a caller
 * treat one tile as no anchor.
 */
using UnityEngine;

namespace ElveNo
{
    [System.Serializable]
    public class ARoadTrackerEntry
    {
        public int Dir;
        public int AnchorHash1;
        public int AnchorHash2;

        public ARoadTrackerEntry()
        {
        }

        public ARoadTrackerEntry(ARoadTrackerEntry copyFrom)
        {
            Dir = copyFrom.Dir;
            AnchorHash1 = copyFrom.AnchorHash1;
            AnchorHash2 = copyFrom.AnchorHash2;
        }

        /// <summary>
        /// Both hashes are looked up through the map controller. A missing location, or either end
        /// without an anchor, makes the entry invalid.
        /// </summary>
        public bool IsValid(AEntity excludeEnt)
        {
            ALocation l1 = AMapController.Instance.GetLocation(AnchorHash1);
            ALocation l2 = AMapController.Instance.GetLocation(AnchorHash2);

            if((l1 == null) || (l2 == null))
            {
                return false;
            }

            // Check for anchor on both ends - because anchors are now required for every tile
            if (!HasRoadAnchorForLocation(l1, excludeEnt))
            {
                return false;
            }
            if (!HasRoadAnchorForLocation(l2, excludeEnt))
            {
                return false;
            }

            return true;
        }

        public bool HasRoadAnchorForLocation(ALocation checkLoc, AEntity excludeEnt)
        {
            // Returns true if the road anchor is town/has an anchor
            AEntityTile checkTile = checkLoc.GetTile();

            if(checkTile == null)
            {
                return false;
            }

            // The excluded tile fails the check before any tag or town test, so a road ending on
            // it is reported invalid.
            if(checkTile == excludeEnt)
            {
                return false;
            }

            if(checkTile.HasTag(AEntity.cTagRoadAnchor, false))
            {
                return true;
            }

            AEntityBuilding build = checkTile.GetTileImprovement("");
            if(build != null)
            {
                if(build.HasTag(AEntity.cTagRoadAnchor, false))
                {
                    return true;
                }
            }

            if(checkTile.IsTown())
            {// Towns and other road anchors share tiles
                return true;
            }

            return false;
        }
    }
}
