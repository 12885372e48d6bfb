using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One domain's entry in the command column's domains module.
	/// </summary>
	public class ACommandColumnDomainEntry : MonoBehaviour
	{
		public ADomainManager GetDomainManager()
		{
			throw new NotImplementedException("unwritten: ACommandColumnDomainEntry.GetDomainManager");
		}

		public void ShowPowerPicker(bool show)
		{
			throw new NotImplementedException("unwritten: ACommandColumnDomainEntry.ShowPowerPicker");
		}
	}
}
