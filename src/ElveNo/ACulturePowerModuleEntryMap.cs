/*
 * Serializable mapping from a resource key to its power container and panel objects.
 */
using System;
using UnityEngine;

namespace ElveNo {
[Serializable]
public class ACulturePowerModuleEntryMap
{
    public string ResKey;
    public GameObject PowerContainer;
    public GameObject PowerPanel;
}
}
