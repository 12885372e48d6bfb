using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One module of the command column (tech, culture or domains).
	/// </summary>
	public class ACommandColumnModule : MonoBehaviour
	{
		public bool GetIsCulturePowerPickerOpen()
		{
			throw new NotImplementedException("unwritten: ACommandColumnModule.GetIsCulturePowerPickerOpen");
		}

		public void ShowCulturePowerPicker(bool show)
		{
			throw new NotImplementedException("unwritten: ACommandColumnModule.ShowCulturePowerPicker");
		}

		public ACommandColumnDomainEntry GetDomainEntry(string domainKey)
		{
			throw new NotImplementedException("unwritten: ACommandColumnModule.GetDomainEntry");
		}
	}
}
