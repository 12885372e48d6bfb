/*
 * Describes one stored entry read back from storage, with its path and value.
 */
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Response
{
	[Preserve]
	public class EntryResponse
	{
		[Preserve]
		public string path
		{
			get;
			set;
		}

		[Preserve]
		public string value
		{
			get;
			set;
		}

		/// <summary>
		/// Kept as a raw string; nothing here parses it.
		/// </summary>
		[Preserve]
		public string timestamp
		{
			get;
			set;
		}
	}
}
