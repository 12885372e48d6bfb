// Stand-in for Vectrosity's Joins.
namespace Vectrosity
{
    public enum Joins
    {
        None,
        Weld
    }
}
