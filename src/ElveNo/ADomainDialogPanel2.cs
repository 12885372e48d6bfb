using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The domain dialog: one domain's specializations and powers.
	/// </summary>
	public class ADomainDialogPanel2 : ADialogBase
	{
		public void ShowDomainSpec(string domain, bool resetView)
		{
			throw new NotImplementedException("unwritten: ADomainDialogPanel2.ShowDomainSpec");
		}

		public bool IsViewedDomain(string domain)
		{
			throw new NotImplementedException("unwritten: ADomainDialogPanel2.IsViewedDomain");
		}
	}
}
