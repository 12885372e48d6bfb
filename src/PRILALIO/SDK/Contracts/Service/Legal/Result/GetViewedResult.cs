/*
 * Result listing document titles; DocumentTitles is a public field rather than a property.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Legal.Result
{
	[Preserve]
	public class GetViewedResult : Contracts.Result
	{
		[Preserve]
		public List<string> DocumentTitles;
	}
}
