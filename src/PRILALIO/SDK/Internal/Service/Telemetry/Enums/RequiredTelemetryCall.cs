/*
 * Names the two required telemetry calls, start and exit.
 */
namespace PRILALIO.SDK.Internal.Service.Telemetry.Enums;

internal enum RequiredTelemetryCall
{
    Start,
    Exit
}
