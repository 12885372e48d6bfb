/*
 * Result holding a list of key-value entries, which is null until assigned rather than empty.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result
{
	[Preserve]
	public class GetAllResult : Contracts.Result
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public List<Entry> Entries { get; set; }
	}
}
