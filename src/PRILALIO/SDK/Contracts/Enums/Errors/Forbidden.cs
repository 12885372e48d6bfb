/*
 * Forbidden subcodes: inactive campaign, third-party connection problems, uncollected telemetry.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum Forbidden
	{
		InactiveCampaign = 0,
		MissingThirdPartyConnection = 1,
		DuplicateThirdPartyConnection = 2,
		TelemetryNotCollected = 3
	}
}
