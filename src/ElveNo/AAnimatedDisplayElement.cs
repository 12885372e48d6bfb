using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// An animated UI element of the combat viewer.
    /// </summary>
    public class AAnimatedDisplayElement : MonoBehaviour
    {
    }
}
