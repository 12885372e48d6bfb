/*
 * Keeps need definitions loaded from an XML asset and handles the population upkeep phase for the
 * game. At Start it registers with AGame as a phase updater and fills NeedInfoDict from
 * NeedInfoXML, keyed by each entry's ID. When AGame calls UpdatePhase with the upkeep phase, only
 * a flag is set. The next Update in that phase clears the flag and asks AGame to move on, so the
 * advance happens on a later frame rather than inside the phase callback.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;

namespace ElveNo
{
    public class APopulationManager : MonoBehaviour, IPhaseUpdater
	{
        /// <summary>
        /// Set in Awake, so it holds whichever instance woke last.
        /// </summary>
        public static APopulationManager Instance;
        /// <summary>
        /// Written by UpdatePhase and read by Update; it is the only state passed between the phase
        /// callback and the frame loop.
        /// </summary>
        protected bool AllowPhaseAdvance = false; // use to space out phase advances over time to allow for animation

        public TextAsset NeedInfoXML;

        /// <summary>
        /// Lines are appended by AddResult; GetSeasonResults returns everything appended so far as
        /// one string.
        /// </summary>
        protected StringBuilder SeasonResults = new StringBuilder();
        public Dictionary<string, ANeedInfo> NeedInfoDict = new Dictionary<string, ANeedInfo>();

        public void Awake()
		{
            Instance = this;
        }

        public void Start()
		{
            AGame.Instance.AddPhaseUpdater(this);
            LoadNeedInfo();
        }

        public void Update()
		{
            if (AGame.Instance.CurrentPhase == GamePhase.cPhasePopulationUpkeep)
			{
                if (AllowPhaseAdvance)
				{
                    // The flag is cleared before advancing, so one UpdatePhase signal gives
                    // exactly one call to NextPhaseSinglePlayer.
                    AllowPhaseAdvance = false;
                    // population manager doesn't do anything right now, will move onto next phase
                    AGame.Instance.NextPhaseSinglePlayer("PopulationManager");
                }
            }
        }

        protected void AddResult(string s)
		{
            SeasonResults.AppendLine(s);
        }

        public string GetSeasonResults()
        {
            return SeasonResults.ToString();
        }

        protected void LoadNeedInfo()
        {
            XmlSerializer xS = new XmlSerializer(typeof(List<ANeedInfo>));
            List<ANeedInfo> tempList;
            using (System.IO.Stream s = AGame.GenerateStreamFromString(NeedInfoXML.text))
            {
                tempList = xS.Deserialize(s) as List<ANeedInfo>;
            }
            // Clearing first lets a repeated load start fresh, but two entries with the same ID in
            // one XML file make Add throw.
            NeedInfoDict.Clear();
            for (int i = 0; i < tempList.Count; i++)
            {
                NeedInfoDict.Add(tempList[i].ID, tempList[i]);
            }
        }

        public ANeedInfo GetNeedInfo(string needKey)
        {
            // An unknown key returns null rather than throwing, so callers must check the result.
            if (NeedInfoDict.ContainsKey(needKey))
            {
                return NeedInfoDict[needKey];
            }
            return null;
        }

        /// <summary>
        /// IPhaseUpdater
        /// </summary>
        public virtual void UpdatePhase(int turnCount, GamePhase currPhase)
        {
            GamePhase myPhase = GamePhase.cPhasePopulationUpkeep;
            // Every phase change reaches this updater, and only the upkeep phase arms the advance.
            if (currPhase != myPhase)
            {
                return;
            }
            AllowPhaseAdvance = true;
        }
    }
}
