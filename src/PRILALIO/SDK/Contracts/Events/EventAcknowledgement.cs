namespace PRILALIO.SDK.Contracts.Events
{
    /// <summary>
    /// The event responsibility acknowledgement status.
    /// </summary>
    public enum EventAcknowledgement : byte
    {
        /// <summary>
        /// <para>Indicates a pristine event acknowledgement that has not been registered yet.</para>
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// <para>Indicates that the handling counts as acknowledged. This MUST be specified if another subscriber has</para>
        /// <para>responsibility for handling this event.</para>
        /// </summary>
        Acknowledged = 1,

        /// <summary>
        /// <para>Indicates that the handling counts as NOT acknowledged. This is only meaningful if there is another</para>
        /// <para>subscriber which also can handle the event, and the logic for determining responsibility acknowledgments</para>
        /// <para>dictates that all registered subscribers have been called, and none has responded with an acknowledgement.</para>
        /// </summary>
        NotAcknowledged = 2,
    };
}
