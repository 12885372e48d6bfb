/*
 * Scores a world position for a decor layer, returning a float.
 */
namespace ElveNo
{
    public delegate float DecorLayerScoreFunction(UnityEngine.Vector3 checkpos);    
}
