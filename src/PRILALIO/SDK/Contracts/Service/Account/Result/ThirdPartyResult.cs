/*
 * Holds two lists of account links, both created empty by the constructor; IsLinkedTo searches
 * only the third-party list.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
	public class ThirdPartyResult
	{
		public List<AccountLink> ParadoxAccountLinks { get; set; }

		public List<AccountLink> ThirdPartyAccountLinks { get; set; }

		/// <summary>
		/// Linear scan that returns true at the first link whose Provider matches; an empty list
		/// gives false.
		/// </summary>
		public bool IsLinkedTo(Provider provider)
		{
			foreach(var account in ThirdPartyAccountLinks)
			{
				if (account.Provider == provider)
				{
					return true;
				}
			}
			return false;
		}

		public ThirdPartyResult()
		{
			ParadoxAccountLinks = new List<AccountLink>();
			ThirdPartyAccountLinks = new List<AccountLink>();
		}
	}
}
