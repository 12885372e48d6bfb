/*
 * Keeps landmark definitions read from XML by ID, plus two pieces of match state: the strings
 * placed under int tile hashes, and the active expedition string pairs. Awake only registers the
 * static Instance. LoadFromXML must be called separately before any definitions exist. Capture and
 * Apply move both state dictionaries to and from a save state object as parallel key and value
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Landmarks placed on the map (by coord hash) and active expeditions.
    /// </summary>
    public class ALandmarkManager : MonoBehaviour
    {
        public static ALandmarkManager Instance;

        public static string cStatExpeditionChance = "StatExpeditionChance";
        public static string cTagLandmark = "Landmark";

        /// <summary>
        /// The landmark definitions (root Landmarks, one Landmark element each).
        /// </summary>
        public TextAsset LandmarksXML;

        public Dictionary<string, ALandmark> Landmarks = new Dictionary<string, ALandmark>();

        public Dictionary<int, string> PlacedLandmarks = new Dictionary<int, string>();
        public Dictionary<string, string> ActiveExpeditions = new Dictionary<string, string>();

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Reads the landmark definitions by ID; without a file there are no landmarks.
        /// </summary>
        public void LoadFromXML()
        {
            // Cleared first, so a reload replaces the definitions instead of adding to them.
            Landmarks.Clear();
            if (LandmarksXML == null)
            {
                return;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(ALandmarkWrapper));
            ALandmarkWrapper wrapper;
            using (var stream = AGame.GenerateStreamFromString(LandmarksXML.text))
            {
                wrapper = serializer.Deserialize(stream) as ALandmarkWrapper;
            }
            if (wrapper == null || wrapper.Entries == null)
            {
                return;
            }
            foreach (ALandmark landmark in wrapper.Entries)
            {
                if (landmark != null && !string.IsNullOrEmpty(landmark.ID))
                {
                    // A later definition with the same ID replaces the earlier one. Entries
                    // without an ID are dropped.
                    Landmarks[landmark.ID] = landmark;
                }
            }
        }

        public void Capture(ALandmarkManagerState state)
        {
            // The state lists are cleared before filling, so a reused state object holds only
            // current entries, and key i always pairs with value i.
            state.PlacedLandmarkKeys.Clear();
            state.PlacedLandmarkValues.Clear();
            foreach (KeyValuePair<int, string> kv in PlacedLandmarks)
            {
                state.PlacedLandmarkKeys.Add(kv.Key);
                state.PlacedLandmarkValues.Add(kv.Value);
            }
            state.ActiveExpeditionKeys.Clear();
            state.ActiveExpeditionValues.Clear();
            foreach (KeyValuePair<string, string> kv in ActiveExpeditions)
            {
                state.ActiveExpeditionKeys.Add(kv.Key);
                state.ActiveExpeditionValues.Add(kv.Value);
            }
        }

        public void Apply(ALandmarkManagerState state)
        {
            // Apply replaces the current state and never merges into it.
            PlacedLandmarks.Clear();
            // The loop stops at the shorter list, so a key or value without a partner is dropped,
            // and a repeated key keeps its last value.
            for (int i = 0; i < state.PlacedLandmarkKeys.Count && i < state.PlacedLandmarkValues.Count; i++)
            {
                PlacedLandmarks[state.PlacedLandmarkKeys[i]] = state.PlacedLandmarkValues[i];
            }
            ActiveExpeditions.Clear();
            for (int i = 0; i < state.ActiveExpeditionKeys.Count && i < state.ActiveExpeditionValues.Count; i++)
            {
                ActiveExpeditions[state.ActiveExpeditionKeys[i]] = state.ActiveExpeditionValues[i];
            }
        }
    }
}
