/*
 * Enumerates option widget kinds with explicit values 0 to 6, so reordering the members keeps each
 * one's number.
 */
namespace ElveNo
{
    public enum AOptionType
    {
        OptionToggle = 0,
        OptionDropdown = 1,
        OptionSlider = 2,
        OptionKeyMapping = 3,
        OptionButton = 4,
        OptionConfigurableKeyMapping = 5,
        OptionHeader = 6,
    }
}
