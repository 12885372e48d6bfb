/*
 * Wraps the outcome of a telemetry call as a single Success flag, which is false by default.
 */
namespace ElveNo
{
    public struct APDXTelemetryResultWrapper
    {
        public bool Success;
    }
}
