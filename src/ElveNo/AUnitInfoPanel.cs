/*
 * Empty MonoBehaviour with no fields, methods or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    public class AUnitInfoPanel : MonoBehaviour {
	}
}
