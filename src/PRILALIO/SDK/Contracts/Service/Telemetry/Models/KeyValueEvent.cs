/*
 * One telemetry event as a name and an ordered list of string key-value pairs, in which a repeated
 * key is kept as a separate pair.
 */
using System.Collections.Generic;
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public class KeyValueEvent: IEvent
    {
        public string                                       Name      { get; set; }
        public IList<KeyValuePair<string, string>>          KeyValues { get; set; }
    }
}
