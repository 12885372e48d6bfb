/*
 * Pairs a reduction amount with a string key, both set by the constructor and publicly writable
 * afterwards.
 */
using UnityEngine;

namespace ElveNo
{
    public class ACostReduction
    {
        public float ReductionValue = 0.0f;
        public string ReductionKey;
        public ACostReduction(float v, string k)
        {
            ReductionKey = k;
            ReductionValue = v;
        }
    }
}
