/*
 * Builds a key-value event in place: AddKeyValue appends a pair to this event and returns it,
 * while AddEvent and Build forward to the parent KeyValueBuilder, so chaining AddEvent starts a
 * new event in the same list.
 */
using System.Collections.Generic;
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public class KeyValueEventBuilder: KeyValueEvent, IBuilder<KeyValueEventBuilder>
    {
        KeyValueBuilder Parent;
        public KeyValueEventBuilder(string name, KeyValueBuilder parent)
        {
            Name = name;
            Parent = parent;
            // Starts empty so that AddKeyValue can append right away.
            KeyValues = new List<KeyValuePair<string, string>>();
        }
        public KeyValueEventBuilder AddEvent(string name)
        {
            return Parent.AddEvent(name);
        }

        public KeyValueEventBuilder AddKeyValue(string key, string value)
        {
            KeyValues.Add(new KeyValuePair<string, string>(key, value));

            return this;
        }

        public List<KeyValueEventBuilder> Build()
        {
            return Parent.Build();
        }
    }

}
