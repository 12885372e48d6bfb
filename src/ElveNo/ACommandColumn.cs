using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The command column: the tech, culture and domain modules and their flyouts.
	/// </summary>
	public class ACommandColumn : MonoBehaviour
	{
		// The module of that type among this column's children; null when there is none
		public ACommandColumnModule GetCommandModule(CommandColumnModuleType moduleType)
		{
			foreach (ACommandColumnModule module in GetComponentsInChildren<ACommandColumnModule>(true))
			{
				if (module.ModuleType == moduleType)
				{
					return module;
				}
			}
			return null;
		}

		// Every module shows the visualized player's state again
		public void RefreshAll()
		{
			foreach (ACommandColumnModule module in GetComponentsInChildren<ACommandColumnModule>(true))
			{
				module.Refresh();
			}
		}

		// Whether a module has its picker flyout open
		public bool HasOpenFlyouts()
		{
			foreach (ACommandColumnModule module in GetComponentsInChildren<ACommandColumnModule>(true))
			{
				if (module.GetIsCulturePowerPickerOpen())
				{
					return true;
				}
			}
			return false;
		}

		public void CloseFlyouts()
		{
			foreach (ACommandColumnModule module in GetComponentsInChildren<ACommandColumnModule>(true))
			{
				module.ShowCulturePowerPicker(false);
			}
		}
	}
}
