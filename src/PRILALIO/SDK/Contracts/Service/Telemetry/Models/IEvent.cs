/*
 * Minimal telemetry event contract holding only a settable name.
 */
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public interface IEvent
    {
        string Name { get; set; }
    }
}
