using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Util
{
	/// <summary>
	/// Runs work on the main thread's synchronization context and lets the caller await its
	/// completion. With no context (outside Unity, or when the SDK was created off the main
	/// thread) the work runs inline on the calling thread.
	/// </summary>
	internal static class SynchronizationContextExtensions
	{
		internal static Task OnMainThread(this SynchronizationContext context, Action action)
		{
			if (context == null || context == SynchronizationContext.Current)
			{
				action();
				return Task.CompletedTask;
			}

			var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			context.Post(_ =>
			{
				try
				{
					action();
					completion.SetResult(true);
				}
				catch (Exception e)
				{
					completion.SetException(e);
				}
			}, null);
			return completion.Task;
		}

		internal static Task OnMainThread(this SynchronizationContext context, Func<Task> work)
		{
			return context.OnMainThread(async () =>
			{
				await work().ConfigureAwait(false);
				return true;
			});
		}

		internal static Task<T> OnMainThread<T>(this SynchronizationContext context, Func<Task<T>> work)
		{
			if (context == null || context == SynchronizationContext.Current)
			{
				return work();
			}

			var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			context.Post(async _ =>
			{
				try
				{
					completion.SetResult(await work());
				}
				catch (Exception e)
				{
					completion.SetException(e);
				}
			}, null);
			return completion.Task;
		}
	}
}
