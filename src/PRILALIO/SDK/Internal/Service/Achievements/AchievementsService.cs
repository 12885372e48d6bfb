/*
 * Builds the achievement list by first bringing two local caches up to date, metadata and then
 * images, with conditional GETs, then fetching the player's progress and joining the three by
 * achievement id. Every request and parser within one call shares a single FlowData. The cached
 * metadata drives the join: each metadata id yields one Achievement, progress the backend sends
 * for unknown ids is dropped, and a missing progress entry becomes an unachieved ProgressModel.
 * Register validates its whole batch before it checks the login, so bad input fails the same way
 * whether or not the player is logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Achievements;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Contracts.Service.Achievements.Result;
using PRILALIO.SDK.Internal.Service.Achievements.Models;
using PRILALIO.SDK.Internal.Service.Achievements.Request;
using PRILALIO.SDK.Internal.Service.Achievements.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
	/// <summary>
	/// The game's achievements: metadata and images (both etag-cached on disk, since they change
	/// rarely) joined with the player's progress, and progress registration.
	/// </summary>
	[Preserve]
	internal class AchievementsService : InternalService, IAchievementsService
	{
		/// <summary>
		/// The service never creates its caches; List both updates and reads the instances passed
		/// in here.
		/// </summary>
		[Preserve]
		public AchievementsService(Context context, AchievementsMetadataCache achievementsDataCache,
			AchievementsImageCache achievementsImageCache) : base("Achievements", context)
		{
			AchievementsDataCache = achievementsDataCache;
			AchievementsImageCache = achievementsImageCache;
		}

		internal AchievementsMetadataCache AchievementsDataCache { get; }
		internal AchievementsImageCache AchievementsImageCache { get; }

		public async Task<ListResult> List()
		{
			var fd = new FlowData();
			// The login is checked before either cache refresh, so a logged-out call sends no
			// request at all.
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<ListResult>("list the achievements");
			}

			// The refreshes run in order and the first failure is returned as a ListResult; a 304
			// for either counts as success and leaves that cache as it was.
			Contracts.Result metadata = await RefreshMetadata(fd).ConfigureAwait(false);
			if (!metadata.Success)
			{
				return metadata.CastTo<ListResult>();
			}

			Contracts.Result images = await RefreshImages(fd).ConfigureAwait(false);
			if (!images.Success)
			{
				return images.CastTo<ListResult>();
			}

			// Unlike the two refresh requests, the progress request carries the session auth
			// header.
			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Achievements)
				.SetPath("progress")
				.SetMethod(RESTMethod.GET)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			PRILALIOResponseParser<GetAllAchievementProgressResponse> parser =
				CreateResponseParser<GetAllAchievementProgressResponse>(response, fd);
			ListResult result = parser.GetResultObject<ListResult>();
			if (!result.Success)
			{
				return result;
			}

			// A reply without an achievements map is read as no progress at all, so every
			// achievement comes out unachieved.
			Dictionary<string, AchievementResponse> progress =
				parser.GetResponse().achievements ?? new Dictionary<string, AchievementResponse>();
			// The caches are read again here instead of reusing what the refreshes saw, so the
			// join uses whatever the refreshes have just stored.
			IAchievementsMetadataData metadataData = await AchievementsDataCache.GetAchievementsData().ConfigureAwait(false);
			IAchievementsImageData imageData = await AchievementsImageCache.GetAchievementsImageData().ConfigureAwait(false);

			result.Achievements = new Dictionary<string, Achievement>();
			foreach (KeyValuePair<string, CachedMetadata> entry in metadataData.Metadata)
			{
				// TryGetValue leaves achievementProgress null when the player has no entry for
				// this id, and ToProgress turns that into an unachieved state.
				progress.TryGetValue(entry.Key, out AchievementResponse achievementProgress);
				// Each image is found by a linear scan of the cached list on id and Achieved flag;
				// with no match the image is null, and with several the first one wins.
				result.Achievements[entry.Key] = new Achievement
				{
					Metadata = new AchievementsMetadata
					{
						Name = entry.Value.Name,
						Titles = entry.Value.Titles,
						Descriptions = entry.Value.Descriptions,
						Hidden = entry.Value.Hidden,
						ProgressMax = entry.Value.ProgressMax,
						ProgressMin = entry.Value.ProgressMin,
						AchievedImage = imageData.Images.FirstOrDefault(i => i.Id == entry.Key && i.Achieved)?.BinaryData,
						UnachievedImage = imageData.Images.FirstOrDefault(i => i.Id == entry.Key && !i.Achieved)?.BinaryData
					},
					Progress = ToProgress(achievementProgress, fd)
				};
			}

			return result;
		}

		public Task<Contracts.Result> Register(string id, ProgressModel progress)
		{
			// A null id becomes an empty key, which the batch overload then rejects as
			// MissingParameter.
			return Register(new Dictionary<string, ProgressModel> { { id ?? "", progress } });
		}

		public async Task<Contracts.Result> Register(Dictionary<string, ProgressModel> achievements)
		{
			var fd = new FlowData();
			// One entry with an empty id or a null progress rejects the whole batch, so nothing is
			// sent.
			if (achievements == null || achievements.Count == 0 ||
			    achievements.Any(a => string.IsNullOrEmpty(a.Key) || a.Value == null))
			{
				return new Contracts.Result
				{
					Success = false,
					Error = new Contracts.Error(InvalidInput.MissingParameter, "Each achievement needs an id and a progress")
				};
			}

			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("register achievement progress");
			}

			// Each entry becomes one element of the JSON array; a null Value is sent as progress
			// 0.
			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Achievements)
				.SetPath("progress")
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(achievements.Select(a => new RegisterUserDataRequest
				{
					id = a.Key,
					isAchieved = a.Value.IsAchieved,
					progress = a.Value.Value ?? 0
				}).ToArray())
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser<RegisterUserDataResponse>(response, fd).GetResultObject();
		}

		/// <summary>
		/// Downloads the metadata unless the backend reports it unchanged (304 for the cached
		/// etag).
		/// </summary>
		private async Task<Contracts.Result> RefreshMetadata(FlowData fd)
		{
			// The cached etag, if any, goes out as If-None-Match so the backend can answer 304
			// when the metadata is unchanged; this request sets no session header.
			IAchievementsMetadataData cached = await AchievementsDataCache.GetAchievementsData().ConfigureAwait(false);
			RequestBuilder builder = CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Achievements)
				.SetPath("metadata")
				.SetMethod(RESTMethod.GET);
			if (!string.IsNullOrEmpty(cached.MetadataEtag))
			{
				builder.AddHeader("If-None-Match", cached.MetadataEtag);
			}

			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			if (response.StatusCode == 304)
			{
				return Contracts.Result.ResultSuccessful();
			}

			PRILALIOResponseParser<GetMetadataResponse> parser = CreateResponseParser<GetMetadataResponse>(response, fd);
			Contracts.Result result = parser.GetResultObject();
			if (!result.Success)
			{
				return result;
			}

			var metadata = new Dictionary<string, AchievementsMetadata>();
			// A reply without an achievements map stores an empty metadata set, replacing the
			// cached one.
			foreach (KeyValuePair<string, MetadataResponse> entry in parser.GetResponse().achievements ?? new Dictionary<string, MetadataResponse>())
			{
				metadata[entry.Key] = new AchievementsMetadata
				{
					Name = entry.Value.name,
					Titles = entry.Value.titles,
					Descriptions = entry.Value.descriptions,
					Hidden = entry.Value.hidden,
					ProgressMax = entry.Value.progress_max,
					ProgressMin = entry.Value.progress_min
				};
			}

			await AchievementsDataCache.SetAllMetadata(metadata).ConfigureAwait(false);
			// The etag is written only after the metadata has been stored and comes from the
			// reply's ETag header; a reply without one stores null.
			await AchievementsDataCache.SetMetadataEtag(GetHeader(response, "ETag")).ConfigureAwait(false);
			return result;
		}

		/// <summary>
		/// Downloads the images unless unchanged; the reply body is the JSON list the image cache
		/// stores.
		/// </summary>
		private async Task<Contracts.Result> RefreshImages(FlowData fd)
		{
			IAchievementsImageData cached = await AchievementsImageCache.GetAchievementsImageData().ConfigureAwait(false);
			RequestBuilder builder = CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Achievements)
				.SetPath("images")
				.SetMethod(RESTMethod.GET);
			if (!string.IsNullOrEmpty(cached.ImagedataEtag))
			{
				builder.AddHeader("If-None-Match", cached.ImagedataEtag);
			}

			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			// The 304 check has to come before the range check below, because 304 lies outside
			// 200–299 and would otherwise be reported as an error.
			if (response.StatusCode == 304)
			{
				return Contracts.Result.ResultSuccessful();
			}

			if (response.StatusCode < 200 || response.StatusCode > 299)
			{
				return CreateResponseParser(response, fd).GetResultObject();
			}

			try
			{
				// The body is decoded as UTF-8 and passed to the image cache unchanged; a null
				// body becomes an empty string, and any exception thrown while storing is reported
				// as MalformedJSON with its message.
				await AchievementsImageCache.SetImages(response.Body == null ? "" : Encoding.UTF8.GetString(response.Body))
					.ConfigureAwait(false);
			}
			catch (Exception e)
			{
				return new Contracts.Result
				{
					Success = false,
					Error = new Contracts.Error(InvalidNetworkResponse.MalformedJSON, "Could not read the achievement images", e.Message)
				};
			}

			// Reached only after the images were stored, so a failed store leaves the previous
			// etag in place.
			await AchievementsImageCache.SetImageDataEtag(GetHeader(response, "ETag")).ConfigureAwait(false);
			return Contracts.Result.ResultSuccessful();
		}

		private ProgressModel ToProgress(AchievementResponse response, FlowData fd)
		{
			// No progress entry gives IsAchieved false with no dates and no Value.
			if (response == null)
			{
				return new ProgressModel { IsAchieved = false };
			}

			// Both dates go through ParseDateTime with the caller name and field name; Value is
			// the raw progress number.
			return new ProgressModel
			{
				IsAchieved = response.isAchieved,
				AchievedDate = ParseDateTime(response.achieved, nameof(List), "achieved", fd),
				UpdatedDate = ParseDateTime(response.updated, nameof(List), "updated", fd),
				Value = response.progress
			};
		}

		/// <summary>
		/// Header names are compared ignoring case, as HTTP header names are case-insensitive; the
		/// first match wins and null means the header is absent.
		/// </summary>
		private static string GetHeader(Network.Models.Response response, string name)
		{
			foreach (KeyValuePair<string, string> header in response.Headers)
			{
				if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return header.Value;
				}
			}

			return null;
		}
	}
}
