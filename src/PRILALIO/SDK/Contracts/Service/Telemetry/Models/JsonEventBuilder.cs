/*
 * Lets one event act as a fluent builder: setters change this event and return it, while AddEvent
 * and Build forward to the parent JsonBuilder. For example,
 * AddEvent("a").SetPayload(p).AddEvent("b").Build() returns the parent's list holding both events,
 * with the payload only on "a".
 */
using System.Collections.Generic;
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public class JsonEventBuilder : JsonEvent, IBuilder<JsonEventBuilder>
    {
        /// <summary>
        /// AddEvent and Build dereference this field, so a null parent makes them throw.
        /// </summary>
        private JsonBuilder Parent;
        public JsonEventBuilder(string name, JsonBuilder parent)
        {
            Name          = name;
            Parent        = parent;
            Payload       = null;
            SchemaVersion = null;
        }
        /// <summary>
        /// These constructors fill the payload and schema version at once, but unlike
        /// JsonBuilder.AddEvent they do not add the event to the parent's list.
        /// </summary>
        public JsonEventBuilder(string name, object payload, JsonBuilder parent)
        {
            Name          = name;
            Parent        = parent;
            Payload       = payload;
            SchemaVersion = null;
        }
        public JsonEventBuilder(string name, object payload, string schemaVersion, JsonBuilder parent)
        {
            Name          = name;
            Parent        = parent;
            Payload       = payload;
            SchemaVersion = schemaVersion;
        }
        public JsonEventBuilder AddEvent(string name)
        {
            return Parent.AddEvent(name);
        }
        public JsonEventBuilder SetPayload(object payload)
        {
            Payload = payload;
            return this;
        }
        public JsonEventBuilder SetSchemaVersion(string schemaVersion)
        {
            SchemaVersion = schemaVersion;
            return this;
        }
        public List<JsonEventBuilder> Build()
        {
            return Parent.Build();
        }
    }
}
