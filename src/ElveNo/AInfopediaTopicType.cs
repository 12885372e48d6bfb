/*
 * Enumerates Infopedia topic categories. ITT_Invalid is zero and therefore the default value.
 */
namespace ElveNo
{
    public enum AInfopediaTopicType
    {
        ITT_Invalid,
        ITT_Unit,
        ITT_Building,
        ITT_Improvement,
        ITT_Specialization,
        ITT_Government,
        ITT_Age,
        ITT_Misc
    }
}
