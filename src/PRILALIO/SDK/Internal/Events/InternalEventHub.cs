/*
 * Wraps an Easy.MessageHub.MessageHub that is created in the constructor and released by Dispose.
 * Subscribe, Unsubscribe, IsSubscribed, the two global handler registrations and
 * ClearSubscriptions call that hub directly on the caller's thread. Publish alone goes through
 * OnMainThread on the SynchronizationContext given at construction, so delivery to subscribers is
 * handed to that context instead of being run by the publisher.
 */
using System;
using System.Threading;
using PRILALIO.SDK.Contracts.Events;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Events
{
    public class InternalEventHub : IInternalEventHub
    {
        private readonly SynchronizationContext _mainThreadSynchronizationContext;
        private readonly Easy.MessageHub.MessageHub _messageHub;

        public InternalEventHub(SynchronizationContext mainThreadSynchronizationContext)
        {
            _mainThreadSynchronizationContext = mainThreadSynchronizationContext;
            _messageHub = new Easy.MessageHub.MessageHub();
        }

        public void Dispose()
        {
            _messageHub.Dispose();
        }

        /// <summary>
        /// The returned Guid is the token that Unsubscribe and IsSubscribed expect.
        /// </summary>
        public Guid Subscribe<T>(Action<T> action)
        {
            return _messageHub.Subscribe(action);
        }

        public Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy)
        {
            return _messageHub.Subscribe(action, throttleBy);
        }

        public void Unsubscribe(Guid token)
        {
            _messageHub.Unsubscribe(token);
        }

        public bool IsSubscribed(Guid token)
        {
            return _messageHub.IsSubscribed(token);
        }

        public void RegisterGlobalHandler(Action<Type, object> onMessage)
        {
            _messageHub.RegisterGlobalHandler(onMessage);
        }

        public void RegisterGlobalErrorHandler(Action<Guid, Exception> onError)
        {
            _messageHub.RegisterGlobalErrorHandler(onError);
        }

        public void Publish<T>(T message)
        {
            _mainThreadSynchronizationContext.OnMainThread(() => _messageHub.Publish(message));
        }
        
        public void ClearSubscriptions()
        {
            _messageHub.ClearSubscriptions();
        }
    }
}
