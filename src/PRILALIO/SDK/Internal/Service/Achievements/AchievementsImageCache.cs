/*
 * Keeps achievement images and their etag in memory, backed by a JSON file. Init loads the file
 * once. Readers get copies. Every change goes through Update, which changes the memory under the
 * lock, writes the file and returns a copy of the new state.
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
using TinyJson;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
	/// <summary>
	/// The achievements' images (base64, one per achievement and achieved state) with the etag
	/// they were served under, kept in memory and in the AchievementsImagedata file.
	/// </summary>
	internal class AchievementsImageCache : IAchievementsImageCache
	{
		private readonly FileIO _fileIO;
		private readonly ILogger _logger;
		/// <summary>
		/// One permit, so Init, reads and updates never touch _data at the same time.
		/// </summary>
		private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
		private AchievementsImageCacheData _data = new AchievementsImageCacheData();

		public AchievementsImageCache(FileIO fileIO, ILogger logger)
		{
			_fileIO = fileIO;
			_logger = logger;
		}

		public async Task Init()
		{
			// The file is read before the lock is taken, so only the swap of _data is serialized.
			OperationResult<AchievementsImageCacheData> read =
				await _fileIO.ReadJSON<AchievementsImageCacheData>(FilePath.AchievementsImagedata).ConfigureAwait(false);
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				// A failed read or an empty file starts from an empty cache. Images is never null
				// after Init.
				_data = read.Status.Success && read.Result != null ? read.Result : new AchievementsImageCacheData();
				_data.Images = _data.Images ?? new List<CachedAchievementImageData>();
			}
			finally
			{
				_lock.Release();
			}
		}

		public async Task<IAchievementsImageData> GetAchievementsImageData()
		{
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				// Returns a copy, so callers cannot change the cached list.
				return Copy(_data);
			}
			finally
			{
				_lock.Release();
			}
		}

		/// <summary>
		/// Stores the etag; the returned state is null, since the images are not metadata.
		/// </summary>
		public async Task<UpdateResult<IAchievementsMetadataData>> SetImageDataEtag(string etag)
		{
			UpdateResult<IAchievementsImageData> update = await Update(data => data.ImagedataEtag = etag).ConfigureAwait(false);
			return new UpdateResult<IAchievementsMetadataData> { Status = update.Status };
		}

		/// <summary>
		/// serverData is the backend's JSON list of images: [{"Id":..,"Achieved":..,"Base64Data":..}].
		/// </summary>
		public Task<UpdateResult<IAchievementsImageData>> SetImages(string serverData)
		{
			// A null or empty payload, or JSON that parses to null, replaces all cached images
			// with an empty list; it does not leave them as they were.
			List<CachedAchievementImageData> images = string.IsNullOrEmpty(serverData)
				? new List<CachedAchievementImageData>()
				: serverData.FromJson<List<CachedAchievementImageData>>() ?? new List<CachedAchievementImageData>();
			return Update(data => data.Images = images);
		}

		private async Task<UpdateResult<IAchievementsImageData>> Update(System.Action<AchievementsImageCacheData> change)
		{
			await _lock.WaitAsync().ConfigureAwait(false);
			try
			{
				// The change is applied in memory first. If the write fails, memory and file
				// disagree until the next successful write.
				change(_data);
				// The write happens inside the lock, so file writes follow the same order as the
				// in-memory changes.
				FileIOStatus status = await _fileIO.WriteJSON(FilePath.AchievementsImagedata, _data).ConfigureAwait(false);
				if (!status.Success)
				{
					_logger?.Log("Could not write the achievements image cache: " + status.Message, LogLevel.L2_Warning);
				}

				return new UpdateResult<IAchievementsImageData> { Status = status, NewState = Copy(_data) };
			}
			finally
			{
				_lock.Release();
			}
		}

		private static AchievementsImageCacheData Copy(AchievementsImageCacheData data)
		{
			return new AchievementsImageCacheData
			{
				ImagedataEtag = data.ImagedataEtag,
				Images = new List<CachedAchievementImageData>(data.Images ?? new List<CachedAchievementImageData>())
			};
		}
	}
}
