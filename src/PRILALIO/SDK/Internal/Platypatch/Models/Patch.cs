/*
 * Data contract for one patch: its timestamp deserializes straight into a DateTime, next to the
 * unpacked and packed sizes as 64-bit values.
 */
using System.Runtime.Serialization;
using System;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class Patch
    {
        [DataMember(Name = "timestamp")]
        public DateTime TimeStamp { get; set; }

        [DataMember(Name = "sizeUnpacked")]
        public long SizeUnpacked { get; set; }

        [DataMember(Name = "sizePacked")]
        public long SizePacked { get; set; }
    }
}
