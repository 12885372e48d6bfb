// Stand-in for UnityEngine's LayerMask (headless): the built-in layer names; other names are unknown (-1).
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_BuiltIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_BuiltIn.Length; i++)
            {
                if (s_BuiltIn[i].Length > 0 && s_BuiltIn[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
