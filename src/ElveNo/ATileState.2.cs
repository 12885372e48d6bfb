using System.Collections.Generic;
using System;
using AOT;
using UnityEngine;

namespace ElveNo
{
	

	[Serializable]
	public class ATileState
	{
		public ATileSlotState ConstructionSlotState = null;
		public List<ATileSlotState> TileSlotStates = new List<ATileSlotState>();

		public string CityCenter;

		public string RecipeName;

		public List<WorkerInfo> WorkerPoolInfo = new List<WorkerInfo>();
		/// <summary>
		/// Kept separate from WorkerPoolInfo.
		/// </summary>
		public List<int> WorkerPoolData = new List<int>();

		/// <summary>
		/// Defaults to the first sprite variation.
		/// </summary>
		public int SpriteVariationIndex = 0;
	}
}
