using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Shows one stat of a tile (output and inputs) in the city panel's workable hex entries.
	/// </summary>
	public class ADataOverlay : MonoBehaviour
	{
		public void SetStat(string statKey, GameObject target)
		{
			throw new NotImplementedException("unwritten: ADataOverlay.SetStat");
		}

		public void Init()
		{
			throw new NotImplementedException("unwritten: ADataOverlay.Init");
		}

		public int GetTotalAmount()
		{
			throw new NotImplementedException("unwritten: ADataOverlay.GetTotalAmount");
		}

		public void ShowInputs(bool show)
		{
			throw new NotImplementedException("unwritten: ADataOverlay.ShowInputs");
		}

		public void SetCappedScale(int cap)
		{
			throw new NotImplementedException("unwritten: ADataOverlay.SetCappedScale");
		}

		public void AddToManifest(AResourceManifest manifest)
		{
			throw new NotImplementedException("unwritten: ADataOverlay.AddToManifest");
		}

		public string GetInputStatKey()
		{
			throw new NotImplementedException("unwritten: ADataOverlay.GetInputStatKey");
		}
	}
}
