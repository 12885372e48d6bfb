/*
 * Holds three public string fields: namespace, event and type. The verbatim identifiers @namespace
 * and @event let these C# keywords be used as field names.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Request
{
	[Preserve]
	public class RegisterLoyaltyEventRequest
	{
		[Preserve]
		public string @namespace;
	
		[Preserve]
		public string @event;

		[Preserve]
		public string type;
	}
}
