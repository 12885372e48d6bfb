/*
 * Keeps a list of resource entries and merges additions into an existing entry with the same ID,
 * conversion type, source and target ID instead of adding a duplicate. AddEntry is the merge point
 * that Merge, ConvertPartial and SplitManifest all go through, so entries keyed the same way add
 * up their Count and ConvertToAmount. ConvertPartial draws down produced stock that matches a
 * requested input. It records the draw as a negative produced entry, a positive consumed entry and
 * a negative demand entry. CollapseSources folds same-ID entries of one conversion type into the
 * earliest one, whatever their source. ToString and GetDisplayText render the list as debug text
 * and as tooltip text.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

namespace ElveNo
{

    public class AResourceManifest
    {
        /// <summary>
        /// Order matters: GetEntryMatching returns the first match, and CollapseSources keeps the
        /// earliest entry of a group.
        /// </summary>
        public List<AResourceEntry> Contents = new List<AResourceEntry>();

        public void Clear()
        {
            Contents.Clear();
        }

        /// <summary>
        /// Removes entries whose ID starts with clearRoot, or with invertMatch set, those whose ID
        /// does not. Entries are gathered first and removed afterwards, because removing from
        /// Contents inside its own foreach would throw.
        /// </summary>
        public void Clear(string clearRoot, bool invertMatch = false)
        {
            List<AResourceEntry> removeEntries = new List<AResourceEntry>();

            foreach(AResourceEntry re in Contents)
            {
                // The comparison with invertMatch acts as an exclusive or. A prefix match with
                // invertMatch false gives true and the entry is removed; a prefix match with
                // invertMatch true gives false and it is kept.
                if(re.ID.StartsWith(clearRoot) != invertMatch)
                {
                    removeEntries.Add(re);
                }
            }

            foreach(AResourceEntry re in removeEntries)
            {
                Contents.Remove(re);
            }
        }

        /// <summary>
        /// With checkValues, a non-empty list still counts as empty when no entry has a positive
        /// Count, so a list of spent or negative entries reports true.
        /// </summary>
        public bool IsEmpty(bool checkValues = false)
        {
            if (Contents.Count == 0)
            {
                return true;
            }

            if(!checkValues)
            {
                return false;
            }

            bool retVal = true;
            for(int i=0; i<Contents.Count; i++)
            {
                if(Contents[i].Count > 0)
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// A matching entry absorbs both Count and ConvertToAmount. Otherwise a new entry is built
        /// from the incoming fields and given its Source, so the caller's object itself is not
        /// stored in Contents.
        /// </summary>
        public void AddEntry(AResourceEntry e)
        {
            AResourceEntry matchEntry = GetEntryMatching(e);
            if(matchEntry != null)
            {
                matchEntry.Count += e.Count;
                matchEntry.ConvertToAmount += e.ConvertToAmount;
                return;
            }

            AResourceEntry newEntry = new AResourceEntry(e.ID, e.Count, e.ConvertToID, e.ConvertToAmount, e.ConvType);
            newEntry.Source = e.Source;
            Contents.Add(newEntry);
        }

        /// <summary>
        /// Each incoming entry goes through AddEntry, so entries matching one already here are
        /// summed and the rest are appended.
        /// </summary>
        public void Merge(AResourceManifest fromManifest)
        {
            foreach(AResourceEntry re in fromManifest.Contents)
            {
                AddEntry(re);
            }
        }

        /// <summary>
        /// For the given conversion type, the first entry with a positive Count absorbs every later
        /// entry with the same ID and a positive Count. The absorbing entry's Source becomes
        /// "COLLAPSED", and the absorbed entries are zeroed and removed. Their source and
        /// ConvertToAmount are dropped, and target IDs are not compared. Example: produced counts
        /// of 3 from one source and 2 from another become a single produced entry of 5.
        /// </summary>
        public void CollapseSources(ResourceConversionType rct)
        {
            List<AResourceEntry> removeEntries = new List<AResourceEntry>();

            for (int j=0; j<Contents.Count; j++)
            { 
                AResourceEntry ej = Contents[j];

                if (ej.ConvType != rct)
                {
                    continue;
                }

                // Absorbed entries have already been zeroed, so this check also skips them when
                // the outer loop reaches them.
                if (ej.Count <= 0)
                {
                    continue;
                }

                for (int i=j+1; i<Contents.Count; i++)
                {
                    AResourceEntry ei = Contents[i];

                    if (ei.ConvType != rct)
                    {
                        continue;
                    }

                    if (ej.ID != ei.ID)
                    {
                        continue;
                    }

                    if (ei.Count <= 0)
                    {
                        continue;
                    }

                    float iCount = ei.Count;

                    ej.Count += iCount;
                    ej.Source = "COLLAPSED";

                    ei.Count = 0;
                    removeEntries.Add(ei);
                }
            }

            // Removal waits until both loops finish, so the indices used above stay valid.
            foreach (AResourceEntry re in removeEntries)
            {
                Contents.Remove(re);
            }

        }

        /// <summary>
        /// Source is compared only when matchSource is true. AddEntry uses the default, so the same
        /// resource from different sources stays in separate entries. Returns null when nothing
        /// matches.
        /// </summary>
        public AResourceEntry GetEntryMatching(AResourceEntry re, bool matchSource = true)
        {
            foreach (AResourceEntry re2 in Contents)
            {
                if (re2.ID != re.ID)
                {
                    continue;
                }
                if (re2.ConvType != re.ConvType)
                {
                    continue;
                }
                if(matchSource)
                {
                    if (re2.Source != re.Source)
                    {
                        continue;
                    }
                }
                if (re2.ConvertToID != re.ConvertToID)
                {
                    continue;
                }
                return re2;
            }

            return null;
        }

        /// <summary>
        /// IDs are returned in list order, and an ID appears once per entry, so it can repeat
        /// across types or sources.
        /// </summary>
        public List<string> GetContentIDs()
        {
            List<string> retVal = new List<string>();

            foreach (AResourceEntry re in Contents)
            {
                retVal.Add(re.ID);
            }

            return retVal;
        }


        // Checks if we have at least some amount of the specified ingredient
        public bool ContainsAny(string searchIDOrTag)
        {
            foreach(AResourceEntry re in Contents)
            {
                if(re.ConvType != ResourceConversionType.RCT_Produced)
                {// only with materials produced by this tile
                    continue;
                }
                if (re.Count <= 0)
                {
                    continue;
                }
                if (AGoodsManager.Instance.CheckIDMatch(searchIDOrTag, re.ID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Satisfies the request re, where re.Count inputs yield re.ConvertToAmount outputs, from
        /// the first produced entry with nonzero Count whose ID the goods manager matches to re.ID.
        /// On success it books the draw into this manifest and returns true, with outputCreated as
        /// whole outputs and convertAmount as inputs used. Otherwise it returns false, with
        /// outputCreated 0 and convertAmount left at re.Count.
        /// </summary>
        public bool ConvertPartial(AResourceEntry re, out float outputCreated, out float convertAmount)
        {
            string searchID = re.ID;
            convertAmount = re.Count;
            bool recordDemand = true;

            outputCreated = 0;

            float oneFinishedVal = re.ConvertToAmount;

            // AddEntry below may append to Contents, but the method returns straight after, so
            // this foreach never advances over the changed list.
            foreach (AResourceEntry accessEntry in Contents)
            {
                if (accessEntry.Count == 0)
                {
                    continue;
                }

                if (accessEntry.ConvType != ResourceConversionType.RCT_Produced)
                {
                    continue;
                }

                if (!AGoodsManager.Instance.CheckIDMatch(searchID, accessEntry.ID))
                {
                    continue;
                }

                float amtAvail = accessEntry.Count;

                if (amtAvail > convertAmount)
                {
                    amtAvail = convertAmount; // convert only as much as is required for this step
                }

                // Inputs needed per output. For example, re.Count 3 with ConvertToAmount 2 gives
                // 1.5.
                float requiredForOneFinished = re.Count / oneFinishedVal;

                if (amtAvail < Mathf.Ceil(requiredForOneFinished))
                {// Must at least meet the ceiling of required values for each iteration - i.e. make sure enough are here to complete the target process at least once
                    // The loop continues, so a later matching entry with more stock can still
                    // satisfy the request.
                    outputCreated = 0;
                }
                else
                {// set a new convert value range
                    // Example: 2 available at 1.5 per output gives adjAmount 1.33, 1 output, and
                    // ceil(1*1.5) = 2 inputs consumed.
                    float adjAmount = amtAvail / requiredForOneFinished;
                    float adjFinishedVal = Mathf.Floor(adjAmount);
                    // Rounding the consumed input up keeps whole units. For example, 4 available
                    // at 1.5 per output gives 2.67, so 2 outputs are made and ceil(3) = 3 inputs
                    // are consumed.
                    float adjWorkedAmt = Mathf.Ceil(adjFinishedVal * requiredForOneFinished);

                    convertAmount = adjWorkedAmt;

                    outputCreated += adjFinishedVal;

                    // Stock is drawn down by adding a negative produced entry with the stock's ID
                    // and source, which AddEntry merges into a matching entry when one exists. The
                    // same amount is then recorded as consumed.
                    AddEntry(new AResourceEntry(accessEntry.ID, -1 * convertAmount, ResourceConversionType.RCT_Produced, accessEntry.Source));
                    AddEntry(new AResourceEntry(accessEntry.ID, convertAmount, ResourceConversionType.RCT_Consumed, accessEntry.Source));

                    if (recordDemand)
                    {
                        // The demand is booked under the requested ID or tag and the request's
                        // source and target, as a negative amount, not under the stock entry's ID.
                        AResourceEntry demandEntry = new AResourceEntry(searchID, -1f * convertAmount, ResourceConversionType.RCT_Demand, re.Source);
                        demandEntry.ConvertToID = re.ConvertToID;
                        AddEntry(demandEntry);
                    }

                    return true;
                }
            }


            return false;
        }


        /// <summary>
        /// Writes one line per entry, zero counts included. The target part appears only when
        /// ConvertToAmount is positive, giving the form "count ID / amount targetID (type)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (AResourceEntry re in Contents)
            {
                string entryTxt = "";
                if (re.ConvertToAmount > 0)
                {
                    entryTxt = string.Format("{0} {1} / {3} {4} ({2})", re.Count, re.ID, re.ConvType, re.ConvertToAmount, re.ConvertToID);
                } else
                {
                    entryTxt = string.Format("{0} {1} ({2})", re.Count, re.ID, re.ConvType);
                }
                sb.AppendLine(entryTxt);

            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one tooltip line per entry with a nonzero count. Names are looked up as game data
        /// or goods according to the ID prefix and wrapped in a generated resource link.
        /// </summary>
        public string GetDisplayText(bool useIconMarkup)
        {
            StringBuilder sb = new StringBuilder();

            bool combineResourceAmounts = true; // could be option, but use this for now
            
            // Resource collection
            foreach (AResourceEntry re in Contents)
            {
                string entryTxt = "";

                if (re.Count == 0)
                {
                    continue;
                }

                // The name stays empty for IDs with neither the game-data nor the goods prefix.
                string resName = "";
                string linkTxtStart, linkTxtEnd;
                linkTxtStart = ALinkManager.GenerateLinkStart(ALinkType.ALT_GeneratedResource, re.ID, out linkTxtEnd, ALinkContext.ALC_WorldTooltip);

                bool isResourceID = false;

                if (re.ID.StartsWith(AGame.cGameDataResourcePrefix))
                {
                    resName = AGame.Instance.GetGameDataDisplayName(re.ID);
                    isResourceID = true;
                }
                else if (re.ID.StartsWith(AGame.cGameDataGoodsPrefix))
                {
                    resName = AGame.Instance.GetGoodsDisplayName(re.ID);
                }

                if(useIconMarkup & isResourceID)
                {// replace with an icon

                    combineResourceAmounts = true; // this doesn't work without combining

                                    
                    string iconSpriteName = AGame.Instance.GetIconNameForResource(re.ID);
                    string iconName = resName;
                    // Amounts are shown combined as one sprite. The per-count form would draw one
                    // sprite per whole unit, so a Count of 3.7 would give 3.
                    int iconCount = combineResourceAmounts ? 1 : Mathf.FloorToInt(re.Count);

                    resName = "";
                    for(int i=0; i<iconCount; i++)
                    {
                        resName += "<sprite name=\"" + iconSpriteName + "\">"; 
                    }
                   
                    resName += " " + iconName;

                }

                // Only produced and untyped entries get text. Converting entries show count, name,
                // target amount and the target's game-data name, without the link start.
                if (re.ConvType == ResourceConversionType.RCT_Produced || re.ConvType == ResourceConversionType.RCT_None)
                {
                    // Tooltip display only.
                    if (re.ConvertToAmount > 0)
                    {
                        // if we have an output ID specified
                        string resNameOutputID = AGame.Instance.GetGameDataDisplayName(re.ConvertToID);
                        entryTxt += string.Format("{0} {1} / {3} {4}", re.Count, resName, "", re.ConvertToAmount, resNameOutputID);
                    }
                    else
                    {
                        if(combineResourceAmounts)
                        {
                            entryTxt += string.Format("{0} {1}{2}{3}", re.Count, linkTxtStart, resName, linkTxtEnd);
                        }
                        else
                        {
                            entryTxt += linkTxtStart + resName + linkTxtEnd;
                        }
                    }
                }

                entryTxt += linkTxtEnd;

                sb.AppendLine(entryTxt);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Both targets are emptied first. Each entry is copied and passed through AddEntry, so
        /// entries that match each other are merged within each output, and the outputs do not
        /// share entry objects with this manifest.
        /// </summary>
        public void SplitManifest(List<string> rootKeys, AResourceManifest foundManifest, AResourceManifest notFoundManifest)
        {
            // Seperates current manifest into those that have a match in the passed list and those that don't. 
            foundManifest.Clear();
            notFoundManifest.Clear();

            foreach(AResourceEntry re in Contents)
            {
                bool isFound = false;
                // A prefix match against any key is enough; an empty rootKeys sends every entry to
                // notFoundManifest.
                foreach(string key in rootKeys)
                {
                    if(re.ID.StartsWith(key))
                    {
                        isFound = true;
                        break;
                    }
                }

                if(isFound)
                {
                    if(foundManifest != null)
                    {
                        foundManifest.AddEntry(new AResourceEntry(re));
                    }
                } else
                {
                    if(notFoundManifest != null)
                    {
                        notFoundManifest.AddEntry(new AResourceEntry(re));
                    }    
                }
            }
        }

    }


}
