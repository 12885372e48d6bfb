// Stand-in for Cinemachine's CinemachineTargetGroup (headless: no camera; the game only holds references to it).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
    }
}
