/*
 * Collects telemetry events that carry payloads: AddEvent creates a JsonEventBuilder tied back to
 * this builder, appends it, and returns it for chaining. Build returns the live Events list
 * itself, not a copy, so later changes to it still show.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public class JsonBuilder: IBuilder<JsonEventBuilder>
    {
        public List<JsonEventBuilder> Events;
        public JsonBuilder() 
        {
            Events = new List<JsonEventBuilder>();
        }
        public JsonEventBuilder AddEvent(string name)
        {
            JsonEventBuilder jsonEvent = new JsonEventBuilder(name, this);
            Events.Add(jsonEvent);
            return jsonEvent;
        }
        public List<JsonEventBuilder> Build()
        {
            return Events;
        }
    }
}
