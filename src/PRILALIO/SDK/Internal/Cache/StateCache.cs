/*
 * Holds one CachedData record behind a one-slot semaphore. Init replaces the record with the
 * file's contents or a fresh one. Update runs a caller's mutation on the live record, writes the
 * whole record to disk, and returns a copy shaped as the requested type, while the getters only
 * copy. The Session, Player and Machine commands receive this object as their update handle, so
 * their changes take this same path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Cache
{
	/// <summary>
	/// The session, player and machine state, kept in one CachedData record that is written to
	/// the StateCache file after every change. Reads return copies; changes go through the
	/// Session, Player and Machine commands, one at a time.
	/// </summary>
	internal class StateCache : IStateCache, IUpdateHandle<CachedData>
	{
		private readonly FileIO _fileIO;
		private readonly ILogger _logger;
		/// <summary>
		/// A semaphore rather than a lock statement, because Update holds it across an await, which
		/// a lock block cannot contain.
		/// </summary>
		private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
		private CachedData _data = new CachedData();

		public StateCache(FileIO fileIO, ILogger logger)
		{
			_fileIO = fileIO;
			_logger = logger;
			Session = new SessionCommand(this);
			Player = new PlayerCommand(this);
			Machine = new MachineCommand(this);
		}

		public ISessionCommand Session { get; }
		public IPlayerCommand Player { get; }
		public IMachineCommand Machine { get; }

		/// <summary>
		/// Loads the record from disk; a missing or unreadable file starts a fresh one.
		/// </summary>
		public async Task Init()
		{
			// The read happens before the lock is taken, so waiting on disk does not block other
			// callers.
			OperationResult<CachedData> read = await _fileIO.ReadJSON<CachedData>(FilePath.StateCache).ConfigureAwait(false);
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				if (read.Status.Success && read.Result != null)
				{
					_data = read.Result;
					// Nulls in the loaded record are normalized, and unviewed documents always
					// start empty after a load, whatever the file held.
					_data.ViewedDocuments = _data.ViewedDocuments ?? new List<string>();
					_data.UnviewedDocuments = new List<Document>();
					_data.PseudonymizedUserData = _data.PseudonymizedUserData ?? new PseudonymizedUserData();
				}
				else
				{
					_logger?.Log("No state cache on disk; starting a new one", LogLevel.L0_Info);
					_data = new CachedData();
				}
			}
			finally
			{
				_lock.Release();
			}
		}

		public async Task<UpdateResult<T>> Update<T>(Action<CachedData> stateMutationHook) where T : class
		{
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				// If the hook throws, the finally block still releases the lock and nothing is
				// written, but changes the hook already made stay in memory.
				stateMutationHook(_data);
				FileIOStatus status = await _fileIO.WriteJSON(FilePath.StateCache, _data).ConfigureAwait(false);
				// A failed write is only logged; the in-memory change stands and the status goes
				// back to the caller.
				if (!status.Success)
				{
					_logger?.Log("Could not write the state cache: " + status.Message, LogLevel.L2_Warning);
				}

				CachedData copy = Copy(_data);
				// Asking for IPlayerData gives a PlayerData view. Any other T gets the record copy
				// through "as", so a T the record does not implement yields a null NewState.
				object view = typeof(T) == typeof(IPlayerData) ? new PlayerData(copy) : (object)copy;
				return new UpdateResult<T> { Status = status, NewState = view as T };
			}
			finally
			{
				_lock.Release();
			}
		}

		public async Task<ISessionData> GetSessionData()
		{
			return await Snapshot().ConfigureAwait(false);
		}

		public async Task<PlayerData> GetPlayerData()
		{
			return new PlayerData(await Snapshot().ConfigureAwait(false));
		}

		async Task<IPlayerData> IStateCache.GetPlayerData()
		{
			return await GetPlayerData().ConfigureAwait(false);
		}

		public async Task<IMachineData> GetMachineData()
		{
			return await Snapshot().ConfigureAwait(false);
		}

		private async Task<CachedData> Snapshot()
		{
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				return Copy(_data);
			}
			finally
			{
				_lock.Release();
			}
		}

		/// <summary>
		/// Lists are rebuilt, null ones become empty, and null pseudonymized data becomes an empty
		/// object, so a copy never shares lists with the live record.
		/// </summary>
		private static CachedData Copy(CachedData data)
		{
			return new CachedData
			{
				SessionToken = data.SessionToken,
				RefreshToken = data.RefreshToken,
				TrustLevel = data.TrustLevel,
				Namespace = data.Namespace,
				UserId = data.UserId,
				CacheUUId = data.CacheUUId,
				LoggedIn = data.LoggedIn,
				ViewedDocuments = new List<string>(data.ViewedDocuments ?? new List<string>()),
				UnviewedDocuments = new List<Document>(data.UnviewedDocuments ?? new List<Document>()),
				PseudonymizedUserData = data.PseudonymizedUserData == null ? new PseudonymizedUserData() : new PseudonymizedUserData
				{
					PseudonymizedUserId = data.PseudonymizedUserData.PseudonymizedUserId,
					IdType = data.PseudonymizedUserData.IdType
				},
				ThirdPartyAutoLoginPromptState = data.ThirdPartyAutoLoginPromptState
			};
		}
	}
}
