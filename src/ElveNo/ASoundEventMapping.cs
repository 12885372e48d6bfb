/*
 * Serializable settings pairing an event name with a sound effect, its repeat interval, ducking
 * times and volume factors, plus a record of a sound event with a play time.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    #region public/serialized vars
    [Serializable]
    public class ASoundEventMapping
    {
        public string EventName;
        public string SoundFXName;
        public float MinRepeatInterval;
        public float DuckMusicSeconds;
        public float DuckAmbientSeconds;
        public float Volume = 1f;
        public float NearZoomVolumeAdj = 1f;
        /// <summary>
        /// The far zoom default is a quarter of the near zoom default of 1.
        /// </summary>
        public float FarZoomVolumeAdj = .25f;
    }
    #endregion

    #region Sound Delay
    public class ASoundDelayEntry
    {
        public string SoundEvent;
        public float PlayTime;
    }

    #endregion
}
