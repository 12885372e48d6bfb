/*
 * Result wrapping a single key-value entry, which stays null until assigned.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result
{
	[Preserve]
	public class GetResult : Contracts.Result
	{
		[Preserve]
		public Entry Entry { get; set; }
	}
}
