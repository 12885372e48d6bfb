// Stand-in for TextMesh Pro's asset and helper types named by the game's aliases (TMP_FontAsset, TMP_ColorGradient, TMP_VertexDataUpdateFlags, TMPro_FontAssetUtilities); empty headless.
using System;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_ColorGradient : ScriptableObject
    {
    }

    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0
    }

    public static class TMPro_FontAssetUtilities
    {
    }
}
