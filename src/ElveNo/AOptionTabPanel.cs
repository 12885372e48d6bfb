using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Marks an options tab panel; DynamicContent is where its option rows are made.
    /// </summary>
    public class AOptionTabPanel : MonoBehaviour
    {
        public GameObject DynamicContent;
    }
}
