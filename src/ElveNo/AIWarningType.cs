/*
 * Enumerates AI warning kinds, such as units near a city or settling too close.
 */
namespace ElveNo {
    public enum AIWarningType
    {
        UnitsNearCity,
        UnitsNearArmy,
        UnitsNearExpansionPoint,
        SettlerNearExpansionPoint,
        SettledTooClose,
        GrowingTooFast,
        Regret,
    }
}
