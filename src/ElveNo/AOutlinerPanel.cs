using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The outliner: lists the player's cities and units.
	/// </summary>
	public class AOutlinerPanel : MonoBehaviour
	{
		public void DoSetup()
		{
			throw new NotImplementedException("unwritten: AOutlinerPanel.DoSetup");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AOutlinerPanel.Refresh");
		}

		public void Show(bool show)
		{
			throw new NotImplementedException("unwritten: AOutlinerPanel.Show");
		}
	}
}
