/*
 * Builder contract: AddEvent returns a new named event of type T, and Build returns the collected
 * list.
 */
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public interface IBuilder<T> where T : IEvent
    {
        T AddEvent(string name);
        List<T> Build();
    }
}
