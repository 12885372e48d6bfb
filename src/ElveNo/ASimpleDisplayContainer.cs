/*
 * Component with no behaviour of its own that holds an inspector-editable list of display
 * elements.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElveNo
{
    public class ASimpleDisplayContainer : MonoBehaviour
    {
        public List<ASimpleDisplayElement> Elements = new List<ASimpleDisplayElement>();
    }
}
