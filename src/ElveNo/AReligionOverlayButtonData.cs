/*
 * Bundles per-city religion figures for an overlay button: followers, population share, per-turn
 * change, faith and unrest, plus the city name and colour.
 */
using UnityEngine;

namespace ElveNo
{
    public struct AReligionOverlayButtonData
    {
        public ACity City;
        public AReligionInfo Info;
        public Color BaseColor;
        public int Followers;
        public float PctOfPopulation;
        public float PctChangePerTurn;
        public float FaithPerTurn;
        public float UnrestPerTurn;
        public string CityName;
    }
}
