using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Marks an object that can be selected on the map, and whether it is selected.
    /// </summary>
    public class ASelectable : MonoBehaviour
    {
        public bool IsSelected;
    }
}
