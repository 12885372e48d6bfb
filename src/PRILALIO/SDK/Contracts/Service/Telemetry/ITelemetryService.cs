/*
 * Telemetry contract with Start and Exit calls, an IsEnabled flag, and Send overloads that take
 * either one event or a list of events implementing IEvent.
 */
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
using PRILALIO.SDK.Contracts.Service.Telemetry.Result;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public interface ITelemetryService
    {
        bool IsEnabled { get; }

        Task<Contracts.Result> Exit();

        Task<SendResult> Send<T>(IList<T> events) where T : IEvent;

        Task<SendResult> Send<T>(T @event) where T : IEvent;

        Task<Contracts.Result> Start();
    }
}
