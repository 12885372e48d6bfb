using System;

namespace PRILALIO.SDK.Contracts.Events
{
    /// <summary>
    /// Must be implemented by all EVENTS THAT REQUIRES responsibility acknowledgment
    /// </summary>
    public interface IEventWithAcknowledgementBase
    {
        /// <summary>
        /// The id of the event instance.
        /// </summary>
        Guid EventId { get; }

        /// <summary>
        /// The acknowledgement. Used to determine that at least one of the subscribers has taken responsibility.
        /// </summary>
        Action<EventAcknowledgement> Acknowledgement { get; }
    }
}
