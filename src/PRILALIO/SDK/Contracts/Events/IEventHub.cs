using System;

namespace PRILALIO.SDK.Contracts.Events
{
    /// <summary>
    /// Hub that routes posted events to subscribers by event type; each subscription is identified
    /// by the Guid token returned from Subscribe. Disposing the hub ends its subscriptions'
    /// lifetime, so tokens held afterwards should not be relied on.
    /// </summary>
    public interface IEventHub : IDisposable
    {
        /// <summary>
        /// <para>Register a function to be invoked when an event with the matching type is posted.</para>
        /// </summary>
        /// <typeparam name="T">The type of the event.</typeparam>
        /// <param name="action">The action to invoke.</param>
        /// <returns>A tokens which can be used to unsubscribe from the event, see <see cref="Unsubscribe(Guid)"/>.</returns>
        Guid Subscribe<T>(Action<T> action);

        /// <summary>
        /// <para>Register a function to be invoked when an event with the matching type OR BASE type is posted.</para>
        /// </summary>
        /// <typeparam name="T">The type of the event.</typeparam>
        /// <param name="action">The action to invoke.</param>
        /// <param name="throttleBy">The throttle amount to apply.</param>
        /// <returns>A tokens which can be used to unsubscribe from the event, see <see cref="Unsubscribe(Guid)"/>.</returns>
        Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy);

        /// <summary>
        /// <para>Unsubscribe from an event. Usually just used by the <see cref="EventToken"/> via its own wrapper.</para>
        /// </summary>
        /// <param name="token">The token returned when subscribing with <see cref="Subscribe{T}(Action{T})"/></param>
        void Unsubscribe(Guid token);

        /// <summary>
        /// <para>Ensure that an id is still subscribed to events</para>
        /// </summary>
        /// <param name="token">The id of the subscription to check</param>
        /// <returns>True if the id is still subscribed to events, False if not.</returns>
        bool IsSubscribed(Guid token);
    }
}
