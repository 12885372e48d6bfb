/*
 * Result holding a list of cloud-save entries; the list is null until assigned, not empty.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Models;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result
{
	[Preserve]
	public class ListEntriesResult : Contracts.Result
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public List<Entry> Entries { get; set; }
	}
}
