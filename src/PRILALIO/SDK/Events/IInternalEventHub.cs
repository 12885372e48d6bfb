/*
 * Extends the public event hub with internal hooks: a catch-all message handler, a global error
 * handler, direct publishing, clearing of all subscriptions, and disposal.
 */
using PRILALIO.SDK.Contracts.Events;
using System;

namespace PRILALIO.SDK.Events
{
    public interface IInternalEventHub : IEventHub, IDisposable
    {
        void RegisterGlobalHandler(Action<Type, dynamic> onMessage);

        /// <summary>
        /// Registers a global error handler.
        /// </summary>
        void RegisterGlobalErrorHandler(Action<Guid, Exception> onError);

        void Publish<T>(T message);

        void ClearSubscriptions();
    }
}
