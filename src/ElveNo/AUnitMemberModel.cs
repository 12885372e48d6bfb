using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Model data of one member of a unit formation.
    /// </summary>
    [System.Serializable]
    public class AUnitMemberModel
    {
        // How many members a unit at full health shows
        public int MemberCount = 1;
        // Ways the member can look; the first is the normal one
        public List<AMemberRepresentation> Representations = new List<AMemberRepresentation>();
        // Walls and gates can open and close
        public bool CanOpen;

        /// <summary>
        /// The members shown for a unit with the given health fraction: at least one while it has
        /// any health, none when dead.
        /// </summary>
        public int GetMemberCountForHealth(float healthFrac)
        {
            if (healthFrac <= 0f)
            {
                return 0;
            }
            return UnityEngine.Mathf.Clamp(UnityEngine.Mathf.CeilToInt(MemberCount * healthFrac), 1, MemberCount);
        }
    }
}
