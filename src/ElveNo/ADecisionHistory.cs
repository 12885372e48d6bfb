using System;

using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// One AI choice per record; DecisionTarget and Note stay null unless passed to the
    /// constructor.
    /// </summary>
    [Serializable]
    public class ADecisionHistory
    {
        // turn this decision was made
        public int TurnNum;

        // what this decision was made for
        public string DecisionTarget = null;

        // what type of thing was decided upon
        public ProductionFilter DecisionType;

        // the actual choice the player made
        public string DecisionChoice;

        // note, if any
        public string Note = null;

        // the WVT used for the choice
        public AWeightedValueTable<string> DecisionWVT = null;


        // constructor
        public ADecisionHistory()
        {

        }


        // constructor
        public ADecisionHistory(int turn, ProductionFilter type, string choice, AWeightedValueTable<string> wvt, string target = null, string note = null)
        {
            TurnNum = turn;
            DecisionTarget = target;
            DecisionType = type;
            DecisionChoice = choice;
            Note = note;
            // The table is stored by reference, so later edits to it show up in this history
            // entry.
            DecisionWVT = wvt;
        }

    }
}
