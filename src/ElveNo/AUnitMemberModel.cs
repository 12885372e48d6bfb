namespace ElveNo
{
    /// <summary>
    /// Model data of one member of a unit formation.
    /// </summary>
    public class AUnitMemberModel
    {
    }
}
