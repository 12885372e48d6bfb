/*
 * Holds one side's battlefield setup: a root object, a facing vector and slot lists grouped by
 * role.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElveNo
{
    public class BattlefieldLayout
    {
    #region Variables

    public bool IsOffense = false;
    public GameObject Root = null;
    /// <summary>
    /// Every list starts null, so readers must handle lists that were never assigned.
    /// </summary>
    public List<ABattlefieldSlot> MilitiaSlots = null;
    public List<ABattlefieldSlot> LineSlots = null;
    public List<ABattlefieldSlot> RangedSlots = null;
    public List<ABattlefieldSlot> StructureSlots = null;
    public List<ABattlefieldSlot> AirSlots = null;
    public List<ABattlefieldSlot> NavalBombFrontSlots = null;
    public List<ABattlefieldSlot> NavalBombBackSlots = null;
    public List<ABattlefieldSlot> UniqueStructureSlots = null;
	/// <summary>
	/// Stays the zero vector until set.
	/// </summary>
	public Vector3 Forward;

    #endregion
    }	// BattlefieldLayout
}	// Namespace
