/*
 * Keeps achievement metadata, keyed by achievement, with its etag in memory, backed by a JSON
 * file. Init loads the file once. Readers get copies. Every change runs through Update, which
 * changes the memory under one lock, writes the whole state to the file and returns a copy of the
 * new state. ClearCache also drops the etag, so the next download is not skipped as unchanged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Service.Achievements.Models;
using PRILALIO.SDK.Internal.Util;
using AchievementsMetadata = PRILALIO.SDK.Contracts.Service.Achievements.Models.AchievementsMetadata;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
	/// <summary>
	/// The achievements' metadata with the etag it was served under, kept in memory and in the
	/// AchievementsMetadata file, so an unchanged list is not downloaded again.
	/// </summary>
	internal class AchievementsMetadataCache : IAchievementsMetadataCache
	{
		private readonly FileIO _fileIO;
		private readonly ILogger _logger;
		/// <summary>
		/// One permit, so Init, reads and updates never touch _data at the same time.
		/// </summary>
		private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
		private AchievementsMetadataCacheData _data = new AchievementsMetadataCacheData();

		public AchievementsMetadataCache(FileIO fileIO, ILogger logger)
		{
			_fileIO = fileIO;
			_logger = logger;
		}

		public async Task Init()
		{
			// The file is read before the lock is taken, so only the swap of _data is serialized.
			OperationResult<AchievementsMetadataCacheData> read =
				await _fileIO.ReadJSON<AchievementsMetadataCacheData>(FilePath.AchievementsMetadata).ConfigureAwait(false);
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				// A failed read or an empty file starts from an empty cache. Metadata is never
				// null after Init.
				_data = read.Status.Success && read.Result != null ? read.Result : new AchievementsMetadataCacheData();
				_data.Metadata = _data.Metadata ?? new Dictionary<string, CachedMetadata>();
			}
			finally
			{
				_lock.Release();
			}
		}

		public async Task<IAchievementsMetadataData> GetAchievementsData()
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

		public Task<UpdateResult<IAchievementsMetadataData>> ClearCache()
		{
			return Update(data =>
			{
				// Clears both the etag and the entries in one write, so the file never holds an
				// etag without its metadata.
				data.MetadataEtag = null;
				data.Metadata = new Dictionary<string, CachedMetadata>();
			});
		}

		public Task<UpdateResult<IAchievementsMetadataData>> SetAllMetadata(Dictionary<string, AchievementsMetadata> metadata)
		{
			return Update(data =>
			{
				// The whole dictionary is replaced. An achievement missing from the input is
				// dropped, and a null input leaves the cache empty.
				data.Metadata = new Dictionary<string, CachedMetadata>();
				foreach (KeyValuePair<string, AchievementsMetadata> entry in metadata ?? new Dictionary<string, AchievementsMetadata>())
				{
					data.Metadata[entry.Key] = new CachedMetadata
					{
						Name = entry.Value.Name,
						Titles = entry.Value.Titles,
						Descriptions = entry.Value.Descriptions,
						Hidden = entry.Value.Hidden,
						ProgressMax = entry.Value.ProgressMax ?? 0,
						ProgressMin = entry.Value.ProgressMin ?? 0
					};
				}
			});
		}

		public Task<UpdateResult<IAchievementsMetadataData>> SetMetadataEtag(string etag)
		{
			return Update(data => data.MetadataEtag = etag);
		}

		private async Task<UpdateResult<IAchievementsMetadataData>> Update(System.Action<AchievementsMetadataCacheData> change)
		{
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				// The change is applied in memory first. If the write fails, memory and file
				// disagree until the next successful write.
				change(_data);
				// The write happens inside the lock, so file writes follow the same order as the
				// in-memory changes.
				FileIOStatus status = await _fileIO.WriteJSON(FilePath.AchievementsMetadata, _data).ConfigureAwait(false);
				if (!status.Success)
				{
					_logger?.Log("Could not write the achievements metadata cache: " + status.Message, LogLevel.L2_Warning);
				}

				return new UpdateResult<IAchievementsMetadataData> { Status = status, NewState = Copy(_data) };
			}
			finally
			{
				_lock.Release();
			}
		}

		private static AchievementsMetadataCacheData Copy(AchievementsMetadataCacheData data)
		{
			return new AchievementsMetadataCacheData
			{
				MetadataEtag = data.MetadataEtag,
				Metadata = new Dictionary<string, CachedMetadata>(data.Metadata ?? new Dictionary<string, CachedMetadata>())
			};
		}
	}
}
