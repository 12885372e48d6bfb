/*
 * Enumerates cloud quality levels from None through High, with values 0 to 3.
 */
namespace ElveNo
{
    public enum CloudQuality
    {
        None,
        Low,
        Med,
        High
    }
}
