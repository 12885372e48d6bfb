/*
 * Error codes for calls refused because telemetry is disabled, no user is logged in, or a mod is
 * disabled.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    public enum InvalidState
    {
        TelemetryDisabled,
        NotLoggedIn,
        ModDisabled
    }
}
