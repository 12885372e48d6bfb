/*
 * Serializable tile state with the same fields as the other ATileState declaration, listed in a
 * different order.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace ElveNo
{
	

	[Serializable]
	public class ATileState
	{
		/// <summary>
		/// Explicitly null until a construction slot state is assigned.
		/// </summary>
		public ATileSlotState ConstructionSlotState = null;
		public List<ATileSlotState> TileSlotStates = new List<ATileSlotState>();

		public string CityCenter;

		public string RecipeName;

		public List<WorkerInfo> WorkerPoolInfo = new List<WorkerInfo>();
		public List<int> WorkerPoolData = new List<int>();

		/// <summary>
		/// -1 until a sprite variation is chosen.
		/// </summary>
		public int SpriteVariationIndex = -1;
	}
}
