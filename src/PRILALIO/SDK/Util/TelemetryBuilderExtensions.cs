/*
 * Converts lists of telemetry events into JsonEvent lists. ToEventsList picks the conversion from
 * the element type. Builders are copied field by field, key-value events are rebuilt with their
 * string values parsed as JSON where possible, and anything else is passed through as a
 * List<JsonEvent>.
 */
namespace PRILALIO.SDK.Util
{
    using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
    using System.Collections.Generic;
    using TinyJson;

    public static class TelemetryBuilderExtensions
    {
        internal static JsonEvent ToJsonEvent(this JsonEventBuilder builderEvent)
        {
            return new JsonEvent()
            {
                Name = builderEvent.Name,
                Payload = builderEvent.Payload,
                SchemaVersion = builderEvent.SchemaVersion
            };
        }

        internal static List<JsonEvent> ToJsonEventsList(this List<JsonEventBuilder> builderEvents)
        {
            var list = new List<JsonEvent>();
            foreach (var e in builderEvents)
            {
                list.Add(e.ToJsonEvent());
            }
            return list;
        }

        internal static List<JsonEvent> TransformV2EventsToV3Format<T>(this IList<T> v2Events) where T : IEvent
        {
            var list = new List<JsonEvent>();
            foreach (var v2 in v2Events)
            {
                // Going through object lets the generic item be cast to the class type; an item
                // that is not a KeyValueEvent throws InvalidCastException.
                var keyValueEvents = (KeyValueEvent)(object)v2;
                var payload = new Dictionary<string, object>();
                // v3 payload is a recursive dictionary of key-value pairs
                // parse string values and convert to objects where required
                foreach (var v2pair in keyValueEvents.KeyValues)
                {
                    // A value the parser turns into an object is stored as that object; when the
                    // parser returns null, the original string is kept.
                    var obj = JSONParser.FromJson<object>(v2pair.Value);
                    if (obj == null)
                    {
                        payload.Add(v2pair.Key, v2pair.Value);
                    }
                    else
                    {
                        payload.Add(v2pair.Key, obj);
                    }
                }
                // SchemaVersion is not set here, so events rebuilt from key-value events keep its
                // default.
                var jsonEvent = new JsonEvent()
                {
                    Name = v2.Name,
                    Payload = payload
                };
                list.Add(jsonEvent);
            }
            return list;
        }

        internal static List<JsonEvent> ToEventsList<T>(this IList<T> builderEvents) where T : IEvent
        {
            if (typeof(T) == typeof(JsonEventBuilder))
            {
                // The as cast yields a list only when the argument really is a
                // List<JsonEventBuilder>, not some other IList.
                return (builderEvents as List<JsonEventBuilder>).ToJsonEventsList();
            }
            else if (typeof(KeyValueEvent).IsAssignableFrom(typeof(T)))
            {
                return builderEvents.TransformV2EventsToV3Format();
            }
            else
            {
                // Returns null when the list is not a List<JsonEvent>.
                return builderEvents as List<JsonEvent>;
            }
        }
    }
}
