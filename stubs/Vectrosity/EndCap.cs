// Stand-in for Vectrosity's EndCap.
namespace Vectrosity
{
    public enum EndCap
    {
        None,
        Back
    }
}
