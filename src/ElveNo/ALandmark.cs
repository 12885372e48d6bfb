/*
 * Defines an XML-loaded landmark with its map tile, category, expedition name and free-form
 * params, plus the rules for where it may be placed. ParseParams must run after deserialization so
 * that IsValid can read the Placement params, each checked against the location until the first
 * failure. GetExpeditionCard finds the card for an expedition stage by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace ElveNo
{
    public class ALandmark
    {

        public string ID;
        public string MapTile;
        public string Category;
        public string Expedition;

        public bool Repeatable;

        /// <summary>
        /// Serialized as Param elements, which ParseParams hands to ParamHelper.
        /// </summary>
        [XmlArrayItem(ElementName = "Param")]
        public List<string> Params;


        // non-serialized
        public AParamHelper ParamHelper = new AParamHelper();

        public void ParseParams()
        {
            ParamHelper.ParseParams(Params, false);
        }

        // params
        public static string cParamRootPlacement = "Placement-";
        public static string cParamPlacementTerrainType = "TerrainType";
        public static string cParamPlacementTerrainTag = "TerrainTag";
        public static string cParamPlacementAdjacentTerrainTag = "AdjacentTerrainTag";
        public static string cParamPlacementAvoidTile = "AvoidTile";

        /// <summary>
        /// Checks to see if coord is valid placement of this landmark
        /// </summary>
        /// <param name="checkCoord"></param>
        /// <returns></returns>
        public bool IsValid(ATileCoord checkCoord)
        {
            // An unknown coordinate fails, while a landmark with no placement params is valid at
            // any location that exists.
            ALocation checkLoc = AMapController.Instance.GetLocation(checkCoord);
            if (checkLoc == null)
            {
                return false;
            }
            // parse params
            List<string> placeParams = ParamHelper.GetParamKeysStartingWith(cParamRootPlacement);

            foreach (string plcParam in placeParams)
            {
                string paramVal = ParamHelper.GetStringParam(plcParam);
                
                // get sub param name
                string rootPart;
                string subPart;
                // A key such as Placement-TerrainTag splits into Placement and the kind TerrainTag
                // checked below.
                AGame.Split(plcParam, '-',out rootPart, out subPart);
                                
                if (!ValidateLocationForPlacementParam(checkLoc, subPart, paramVal))
                {
                    // exit at first fail
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for any kind it does not recognize, so such a param makes every location
        /// invalid.
        /// </summary>
        protected bool ValidateLocationForPlacementParam(ALocation checkLoc, string placeParam, string paramVal)
        {
            if (placeParam == cParamPlacementTerrainType)
            {
                // check this tile is of this landmarks terrain type
                if (checkLoc.GetTerrainType().ID == paramVal)
                {
                    return true;
                }
            }
            else if (placeParam == cParamPlacementTerrainTag)
            {
                // check this tile's terrain type has the tag
                ATerrainType cTT = checkLoc.GetTerrainType();
                string sanTag = AGame.SanitizeTag(paramVal);
                if (cTT.HasTag(sanTag))
                {
                    return true;
                }
            }
            else if (placeParam == cParamPlacementAdjacentTerrainTag)
            {
                // check an adjacent tile's terrain type has the tag
                List<ALocation> cLocs = checkLoc.GetAdjacentLocations();
                string sanTag = AGame.SanitizeTag(paramVal); 
                foreach (ALocation cLoc in cLocs)
                {
                    if (cLoc.GetTerrainType().HasTag(sanTag))
                    {
                        return true;
                    }
                }
            }            
            else if (placeParam == cParamPlacementAvoidTile)
            {
                // check no tile of this type is within the radius
                string cType = paramVal;
                // The avoided tile type must not appear within 3 tiles of the location.
                int radius = 3;
                if (!AMapController.Instance.HasTileOfTypeInRadius(checkLoc.TileCoord, cType, radius))
                {
                    return true;
                }
            }
            return false;
        }

        public ACard GetExpeditionCard(int stageNum, bool warnOnFail)
        {
            // Looks up the name and stage joined by an underscore first, e.g. Cave_0; only stage 0
            // falls back to the bare expedition name.
            string expeditionTag = string.Format("{0}_{1}", Expedition, stageNum);
            ACard retval = ADeckManager.Instance.FindCardAuto(expeditionTag, DeckZone.DZ_Definition);
            if(retval == null && stageNum == 0)
            {
                retval = ADeckManager.Instance.FindCardAuto(Expedition, DeckZone.DZ_Definition);
            }
            
            if( retval == null)
            {
                if (warnOnFail)
                {
                    ALogger.LogWarning(string.Format("GetExpeditionCard, stage {0} could not find card from [{1}]", stageNum, Expedition));
                }
            }
            return retval;
        }
    }

    [XmlRoot("Landmarks")]
    public class ALandmarkWrapper
    {
        [XmlElement("Landmark")]
        public ALandmark[] Entries;
    }
}
