/*
 * Result holding a list of legal documents, which is null until assigned rather than an empty
 * list.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Legal.Result
{
	[Preserve]
	public class ListUnviewedResult : Contracts.Result
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public List<Document> Documents { get; set; }
	}
}
