using System;

namespace PRILALIO.SDK.Contracts.Events
{
    /// <summary>
    /// Must be implemented by all EVENTS THAT DO NOT NEED responsibility acknowledgment
    /// </summary>
    public interface IEventBase
    {
        /// <summary>
        /// The id of the event instance.
        /// </summary>
        Guid EventId { get; }
    }
}
