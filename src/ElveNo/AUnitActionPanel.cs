using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The panel of actions of the selected unit.
    /// </summary>
    public class AUnitActionPanel : MonoBehaviour
    {
    }
}
