/*
 * Collects key-value telemetry events: AddEvent creates a KeyValueEventBuilder pointing back here,
 * appends it in call order, and returns it for chaining. Build hands back the same Events list, so
 * later AddEvent calls still change what it returned.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public class KeyValueBuilder : IBuilder<KeyValueEventBuilder>
    {
        public List<KeyValueEventBuilder> Events;
        public KeyValueBuilder()
        {
            Events = new List<KeyValueEventBuilder>();
        }
        public KeyValueEventBuilder AddEvent(string name)
        {
            KeyValueEventBuilder keyValueEvent = new KeyValueEventBuilder(name, this);
            Events.Add(keyValueEvent);
            return keyValueEvent;
        }
        public List<KeyValueEventBuilder> Build()
        {
            return Events;
        }
    }
}
