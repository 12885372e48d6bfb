/*
 * Serializable unit attachment: a name, a root GameObject, and a percent chance to appear.
 */
using System;
using UnityEngine;

namespace ElveNo
{
    [Serializable]
    public struct AUnitAttachment
    {
        public string AttachmentName;
        public UnityEngine.GameObject AttachmentRoot;
        public float PctChanceToAppear;
    }
}
