/*
 * Enumerates member health stages (healthy, damaged and destroyed), with implicit values 0 to 2.
 */
namespace ElveNo
{
    public enum AMemberHealthStage
    {
        AMHS_Healthy,
        AMHS_Damaged,
        AMHS_Destroyed
    }
}
