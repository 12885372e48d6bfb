// Replacement for Easy.MessageHub's MessageHub: typed publish/subscribe with tokens, throttling, a global handler and a global error handler.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Easy.MessageHub
{
    public sealed class MessageHub : IInternalMessageHub
    {
        private readonly object padlock = new object();
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private Action<Type, object> globalHandler;
        private Action<Guid, Exception> globalErrorHandler;

        public void RegisterGlobalHandler(Action<Type, object> onMessage)
        {
            lock (padlock)
            {
                globalHandler = onMessage;
            }
        }

        public void RegisterGlobalErrorHandler(Action<Guid, Exception> onError)
        {
            lock (padlock)
            {
                globalErrorHandler = onError;
            }
        }

        /// <summary>
        /// Every subscription whose message type the message is (the type itself, a base class or
        /// an interface) receives it, in subscription order. A handler that throws does not stop
        /// the others: the error goes to the global error handler, or, when there is none, is
        /// rethrown after all handlers have run.
        /// </summary>
        public void Publish<T>(T message)
        {
            // The type that picks the subscribers and goes to the global handler is the message's
            // runtime type whenever the message is not null; Easy.MessageHub uses typeof(T), so
            // there a derived message published as its base type does not reach subscribers of the
            // derived type.
            Type messageType = message != null ? message.GetType() : typeof(T);
            Subscription[] current;
            Action<Type, object> onMessage;
            Action<Guid, Exception> onError;
            lock (padlock)
            {
                current = subscriptions.ToArray();
                onMessage = globalHandler;
                onError = globalErrorHandler;
            }

            onMessage?.Invoke(messageType, message);

            List<Exception> unhandled = null;
            foreach (Subscription subscription in current)
            {
                if (!subscription.MessageType.IsAssignableFrom(messageType) || !subscription.IsActive)
                {
                    continue;
                }

                try
                {
                    subscription.Handle(message);
                }
                catch (Exception ex)
                {
                    if (onError != null)
                    {
                        onError(subscription.Token, ex);
                    }
                    else
                    {
                        (unhandled ??= new List<Exception>()).Add(ex);
                    }
                }
            }

            // With no global error handler, the caught exceptions are rethrown here, a single one
            // as it is and several in an AggregateException; Easy.MessageHub only passes each one
            // to the global error handler when one is set, and otherwise drops it.
            if (unhandled != null)
            {
                throw unhandled.Count == 1 ? unhandled[0] : new AggregateException(unhandled);
            }
        }

        public Guid Subscribe<T>(Action<T> action)
        {
            return Subscribe(action, TimeSpan.Zero);
        }

        /// <summary>
        /// With a throttle above zero, a message that comes less than throttleBy after the last one
        /// delivered to this subscription is dropped.
        /// </summary>
        public Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Subscription subscription = new Subscription(typeof(T), message => action((T)message), throttleBy);
            lock (padlock)
            {
                subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        public void Unsubscribe(Guid token)
        {
            lock (padlock)
            {
                int index = subscriptions.FindIndex(s => s.Token == token);
                if (index >= 0)
                {
                    subscriptions[index].IsActive = false;
                    subscriptions.RemoveAt(index);
                }
            }
        }

        public bool IsSubscribed(Guid token)
        {
            lock (padlock)
            {
                return subscriptions.Exists(s => s.Token == token);
            }
        }

        public void ClearSubscriptions()
        {
            lock (padlock)
            {
                foreach (Subscription subscription in subscriptions)
                {
                    subscription.IsActive = false;
                }

                subscriptions.Clear();
            }
        }

        public void Dispose()
        {
            lock (padlock)
            {
                globalHandler = null;
                globalErrorHandler = null;
            }

            ClearSubscriptions();
        }

        private sealed class Subscription
        {
            public readonly Guid Token = Guid.NewGuid();
            public readonly Type MessageType;
            public volatile bool IsActive = true;
            private readonly Action<object> handler;
            private readonly long throttleTicks;
            private readonly object padlock = new object();
            private long lastDeliveredTicks;
            private bool delivered;

            public Subscription(Type messageType, Action<object> handler, TimeSpan throttleBy)
            {
                MessageType = messageType;
                this.handler = handler;
                throttleTicks = throttleBy > TimeSpan.Zero ? (long)(throttleBy.TotalSeconds * Stopwatch.Frequency) : 0;
            }

            public void Handle(object message)
            {
                if (throttleTicks > 0)
                {
                    long now = Stopwatch.GetTimestamp();
                    lock (padlock)
                    {
                        if (delivered && now - lastDeliveredTicks < throttleTicks)
                        {
                            return;
                        }

                        delivered = true;
                        lastDeliveredTicks = now;
                    }
                }

                handler(message);
            }
        }
    }
}
