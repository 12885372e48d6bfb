/*
 * Exchanges an id for the player's telemetry pseudonym by posting it to the telemetry host's
 * "pseudonymize" path. The id and its type come from the config when both are set, and from the
 * machine's generated id otherwise. On success the result carries the returned pseudonym and the
 * id type that was sent. On failure a warning is logged and the failed result is returned
 * unchanged.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Service.Telemetry.Request;
using PRILALIO.SDK.Internal.Service.Telemetry.Response;
using PRILALIO.SDK.Internal.Service.Telemetry.Result;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{
	/// <summary>
	/// Exchanges the player's platform id (Config.UserIdType/UserId) for the pseudonym telemetry
	/// is sent under. Without a configured id the machine's generated id is used, with id type
	/// "machine".
	/// </summary>
	[Preserve]
	internal class PseudonymizationService : InternalService, IPseudonymizationService
	{
		internal const string MachineIdType = "machine";

		[Preserve]
		public PseudonymizationService(Context context) : base("Pseudonymization", context)
		{
		}

		public async Task<PseudonymizationResult> GetPseudonymizedUserId()
		{
			var fd = new FlowData();
			// Both UserId and UserIdType must be non-empty. If either is empty, both request
			// fields switch to the machine values, so a configured type is never paired with the
			// machine id.
			bool hasUserId = !string.IsNullOrEmpty(_context.Config.UserId) && !string.IsNullOrEmpty(_context.Config.UserIdType);
			var request = new TelemetryPseudonymizationRequest
			{
				idType = hasUserId ? _context.Config.UserIdType : MachineIdType,
				thirdPartyId = hasUserId ? _context.Config.UserId : _context.MachineGeneratedUId
			};

			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Telemetry)
				.SetPath("pseudonymize")
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(request)
				.Send()
				.ConfigureAwait(false);

			PRILALIOResponseParser<PseudonymizationResponse> parser = CreateResponseParser<PseudonymizationResponse>(response, fd);
			PseudonymizationResult result = parser.GetResultObject<PseudonymizationResult>();
			if (result.Success)
			{
				result.PseudonymId = parser.GetResponse().pseudonymId;
				// The type is copied from the request rather than the response, so it always names
				// the id that was actually sent; for example, it is "machine" in the fallback
				// case.
				result.PseudonymIdType = request.idType;
			}
			else
			{
				// PseudonymId stays unset here, so callers must check Success before reading it.
				Log("Pseudonymization failed", LogLevel.L2_Warning, fd);
			}

			return result;
		}
	}
}
