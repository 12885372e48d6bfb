// Stand-in for Vectrosity's LineType.
namespace Vectrosity
{
    public enum LineType
    {
        Continuous,
        Discrete
    }
}
