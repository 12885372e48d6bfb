using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The command column: the tech, culture and domain modules and their flyouts.
	/// </summary>
	public class ACommandColumn : MonoBehaviour
	{
		public ACommandColumnModule GetCommandModule(CommandColumnModuleType moduleType)
		{
			throw new NotImplementedException("unwritten: ACommandColumn.GetCommandModule");
		}

		public void RefreshAll()
		{
			throw new NotImplementedException("unwritten: ACommandColumn.RefreshAll");
		}

		public bool HasOpenFlyouts()
		{
			throw new NotImplementedException("unwritten: ACommandColumn.HasOpenFlyouts");
		}

		public void CloseFlyouts()
		{
			throw new NotImplementedException("unwritten: ACommandColumn.CloseFlyouts");
		}
	}
}
