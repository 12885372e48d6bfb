/*
 * Loads ideal stack compositions from an XML text asset and finds which of them fit a unit or a
 * whole stack for a player. Awake keeps one persistent instance, and Init must run before any
 * query, since the list is empty until loaded. A composition fits a unit when its maximum unit
 * count equals the player's maximum army size and the unit carries at least one of its tags. A
 * stack's fits are the union over its units, and ChooseBestUnitForStack separately picks the
 * nearest free candidate.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{

    public class AStackCompositionManager : MonoBehaviour
    {
        public static AStackCompositionManager Instance;

        public TextAsset IdealStacksInfoXML;


        public List<AStackComposition> IdealStackCompositions = new List<AStackComposition>();

        /// <summary>
        /// A later copy destroys its own game object, so the first instance and its loaded list
        /// survive scene loads.
        /// </summary>
        public void Awake()
        {
            if(Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void Init()
        {
            LoadIdealStackCompositionsInfo(IdealStacksInfoXML);
        }

        private void LoadIdealStackCompositionsInfo(TextAsset trackInfoText)
        {
            XmlSerializer trackSerializer = new XmlSerializer(typeof(List<AStackComposition>));

            List<AStackComposition> tempList;
            using (Stream reader = AGame.GenerateStreamFromString(trackInfoText.text))
            {
                tempList = trackSerializer.Deserialize(reader) as List<AStackComposition>;
            }

            // AddRange appends, so calling Init more than once leaves duplicate compositions in
            // the list.
            IdealStackCompositions.AddRange(tempList);
        }

        /// <summary>
        /// Fills retVal with the distinct compositions that fit any unit in the stack; a stack with
        /// no units leaves it empty.
        /// </summary>
        public void GetPossibleStacksForStack(AArmyStack stack, APlayer forPlayer, List<AStackComposition> retVal)
        {
            retVal.Clear();
            List<AEntityCharacter> units = new List<AEntityCharacter>();
            stack.GetUnits(units);

            if(units.Count == 0)
            {
                return;
            }

            List<AStackComposition> possibleStacks = new List<AStackComposition>();

            foreach(AEntityCharacter unit in units)
            {
                GetPossibleStacksForUnit(unit, forPlayer, possibleStacks);

                foreach(AStackComposition possStack in possibleStacks)
                {
                    // Contains compares references, so a composition found through several units
                    // is added only once.
                    if(!retVal.Contains(possStack))
                    {
                        retVal.Add(possStack);
                    }
                }
            }

            return;
        }

        public void GetPossibleStacksForUnit(AEntityCharacter unit, APlayer forPlayer, List<AStackComposition> retVal)
        {
            retVal.Clear();
            
            foreach (AStackComposition acs in IdealStackCompositions)
            {
                int acsUnitCount = acs.MaxUnits;
                if (forPlayer.GetGameValueInt(ALocation.cMaxArmySize, false, true) != acsUnitCount )
                {// Max unit count doesn't match
                    continue;
                }

                // A mismatch only logs a warning; the composition is still tested against the
                // unit.
                if (acs.UnitTags.Count != acsUnitCount)
                {
                    ALogger.LogWarning("Max units count does not match unit entries");
                }

                foreach( string unitTag in acs.UnitTags)
                {
                    // One matching tag is enough, so the search stops at the first hit.
                    if (unit.HasTag(unitTag, false))
                    {
                        if(retVal.Contains(acs))
                        {
                            break; // do not add again
                        }
                        
                        retVal.Add(acs);
                        break;
                    }


                }
            }

            return;
        }

        /// <summary>
        /// Skips units that are contained or containing, scores the rest as 1 divided by the
        /// squared tile distance to forStack, and returns the highest. For example, distances 2 and
        /// 3 score 0.25 and 0.11, so the nearer unit wins, and on a tie the earlier one is kept. A
        /// unit at distance 0 scores float infinity and is picked. With no candidate it returns
        /// null and sets fromStack to null.
        /// </summary>
        public AEntityCharacter  ChooseBestUnitForStack(List<KeyValuePair<AStackCompositionInfo, AEntityCharacter>> units, AArmyStack forStack, out AArmyStack fromStack)
        {
            float bestScore = 0.0f;
            AEntityCharacter retVal = null;
            fromStack = null;

            foreach (KeyValuePair<AStackCompositionInfo, AEntityCharacter> kv in units)
            {
                AEntityCharacter c = kv.Value;

                if (c.IsContained() || c.IsContaining())
                {
                    continue;
                }

                int dist = c.GetLocation().TileCoord.TileDistance(forStack.TileCoord);
                float score = 1.0f;
                score = score / (dist * dist);

                if (score > bestScore)
                {
                    bestScore = score;
                    retVal = c;
                    fromStack = kv.Key.Stack;
                }
            }

            return retVal;
        }


        public void Update()
        {

        }
    }
}
