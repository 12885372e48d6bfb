using System;

namespace ElveNo
{
    /// <summary>
    /// Matches on religion name and origin coordinate only, so two sources from the same tile and
    /// religion match even when Value differs.
    /// </summary>
    public class AReligionSource
    {
        // where it came from
        public ATileCoord FromCoord;

        // how much it gave
        public float Value = 0.0f;

        // which religion (by name) it is from
        public string ReligionID;

        // various
        public bool IsMatch(AReligionSource rs)
        {
            // check religion
            if (rs.ReligionID.CompareTo(ReligionID) != 0)
                return false;

            // check coord
            if (rs.FromCoord.IsEqual(FromCoord) == false)
                return false;

            // done
            return true;
        }
    }
}
