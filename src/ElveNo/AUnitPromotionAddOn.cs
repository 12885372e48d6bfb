using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Add-on of the unit panel that shows a unit's promotions.
    /// </summary>
    public class AUnitPromotionAddOn : MonoBehaviour
    {
    }
}
