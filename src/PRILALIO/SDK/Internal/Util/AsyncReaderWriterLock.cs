using System.Threading;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Util
{
	/// <summary>
	/// An awaitable lock guarding one file. The writer side is exclusive; acquiring it waits
	/// without blocking a thread and can be cancelled.
	/// </summary>
	public class AsyncReaderWriterLock
	{
		private readonly SemaphoreSlim _writer = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Completes once the lock is held; throws OperationCanceledException if the token fires
		/// first, in which case the lock is not held.
		/// </summary>
		public Task AcquireWriterLock(CancellationToken cancellationToken = default)
		{
			return _writer.WaitAsync(cancellationToken);
		}

		/// <summary>
		/// Must be called exactly once for each successful AcquireWriterLock.
		/// </summary>
		public void ReleaseWriterLock()
		{
			_writer.Release();
		}
	}
}
