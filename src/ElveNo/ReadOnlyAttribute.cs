using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Marks a field the inspector shows but does not let anyone edit.
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
