/*
 * Declares a message hub contract: Subscribe returns a Guid token for Unsubscribe and
 * IsSubscribed, and the internal interface adds publishing, global handlers and clearing
 * subscriptions.
 */
using System;

namespace Easy.MessageHub
{
	public interface IInternalMessageHub : IMessageHub, IDisposable
	{
		void RegisterGlobalHandler(Action<Type, object> onMessage);
		void RegisterGlobalErrorHandler(Action<Guid, Exception> onError);
		void Publish<T>(T message);
		void ClearSubscriptions();
	}

	public interface IMessageHub : IDisposable
	{
		Guid Subscribe<T>(Action<T> action);
		Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy);
		void Unsubscribe(Guid token);
		bool IsSubscribed(Guid token);
	}
}
