using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Response
{
	/// <summary>
	/// Response body, built on HTTPBodyBase, that carries the returned stored entries.
	/// </summary>
	[Preserve]
	internal class GetEntryResponse : HTTPBodyBase
	{
		/// <summary>
		/// Stays null until assigned, since nothing here initialises it.
		/// </summary>
		[Preserve]
		public EntryResponse[] entries
		{
			get;
			set;
		}
	}
}
