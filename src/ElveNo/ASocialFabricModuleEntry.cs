/*
 * Serializable mapping from a resource key to its meter container and text objects.
 */
using System;
using UnityEngine;

namespace ElveNo {
[Serializable]
public class ASocialFabricModuleEntry
{
    public string ResKey;
    public GameObject MeterContainer;
    public GameObject MeterText;
}
}
