/*
 * Enumerates map editor modes. MEM_None is zero and therefore the default.
 */
namespace ElveNo
{
    public enum AMapEditorMode
    {
        MEM_None,
        MEM_Terrain,
        MEM_Border,
        MEM_SpawnUnit
    }
}
