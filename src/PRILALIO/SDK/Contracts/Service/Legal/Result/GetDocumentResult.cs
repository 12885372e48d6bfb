/*
 * Result wrapping a single legal Document, which stays null until assigned.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Legal.Result
{
	[Preserve]
	public class GetDocumentResult : Contracts.Result
	{
		[Preserve]
		public Document Document { get; set; }
	}
}
