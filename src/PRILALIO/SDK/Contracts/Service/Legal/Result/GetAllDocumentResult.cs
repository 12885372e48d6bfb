/*
 * Result holding a list of legal documents; the list is null until assigned.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Legal.Result
{
	[Preserve]
	public class GetAllDocumentResult : Contracts.Result
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public List<Document> Documents { get; set; }
	}
}
