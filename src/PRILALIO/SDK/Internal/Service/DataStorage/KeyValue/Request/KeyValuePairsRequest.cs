/*
 * Carries a single key-value pair for a request, pairing a path with its string value.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Request
{
	[Preserve]
	internal class KeyValuePairsRequest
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
	}
}
