namespace ElveNo
{
    /// <summary>
    /// Type and health of one unit, for unit lists in the UI.
    /// </summary>
    public class AUnitStatus
    {
        public string TypeID;
        public float HealthFrac;

        /// <summary>
        /// The status from a unit's combat data; a routed unit (no command left) counts as zero
        /// health, as AEntityCharacter.GetUnitStatus does for broken units.
        /// </summary>
        public static AUnitStatus FromCombatData(string typeID, AGameData data)
        {
            AUnitStatus status = new AUnitStatus();
            status.TypeID = typeID;
            float health = data.GetFloatValue(AEntityCharacter.cStatHealth);
            float max = data.GetFloatValueCap(AEntityCharacter.cStatHealth, AGameData.cCapMax);
            status.HealthFrac = max > 0f ? UnityEngine.Mathf.Clamp01(health / max) : (health > 0f ? 1f : 0f);
            if (data.GetFloatValue(AEntityCharacter.cStatCommand) <= 0f)
            {
                status.HealthFrac = 0f;
            }
            return status;
        }
    }
}
