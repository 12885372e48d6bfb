namespace ElveNo
{
    /// <summary>
    /// Type and health of one unit, for unit lists in the UI.
    /// </summary>
    public class AUnitStatus
    {
        public string TypeID;
        public float HealthFrac;
    }
}
