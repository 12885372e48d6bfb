/*
 * Wraps the backend key-value store in overloads that reduce to three shapes: a validated key list
 * for Delete and Get, a validated entry list for Set, and DeleteAll. Input is checked before the
 * login, so bad keys fail without a request. Reads go through Fetch, where an empty key list means
 * every entry; Get(string) then picks its own entry out of the result and reports a missing key as
 * NotFound.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result;
using PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Request;
using PRILALIO.SDK.Internal.Service.DataStorage.KeyValue.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.DataStorage.KeyValue
{
	/// <summary>
	/// The player's key-value store on the backend; every call needs a logged-in player. Keys
	/// travel as "path" query parameters, values as a list of {path, value} pairs.
	/// </summary>
	[Preserve]
	internal class KeyValueService : InternalService, IKeyValueService
	{
		[Preserve]
		public KeyValueService(Context context) : base("KeyValue", context)
		{
		}

		public Task<Contracts.Result> Delete(Entry entry)
		{
			// new[] { ... } is a string[], so this binds to the params overload and from there to
			// the IEnumerable one; a null entry gives a null key that fails validation.
			return Delete(new[] { entry?.Key });
		}

		public Task<Contracts.Result> Delete(IEnumerable<Entry> entries)
		{
			return Delete((entries ?? new Entry[0]).Select(e => e?.Key));
		}

		public Task<Contracts.Result> Delete(params string[] keys)
		{
			// The cast is what selects the IEnumerable overload; without it the call would bind
			// back to this params method.
			return Delete((IEnumerable<string>)keys);
		}

		public Task<Contracts.Result> Delete(string key)
		{
			return Delete(new[] { key });
		}

		public async Task<Contracts.Result> Delete(IEnumerable<string> keys)
		{
			// Materialized once because the keys are checked first and then enumerated again to
			// build the query.
			List<string> keyList = (keys ?? new string[0]).ToList();
			// A single null or empty key rejects the whole call, so no partial delete is ever
			// sent.
			if (keyList.Count == 0 || keyList.Any(string.IsNullOrEmpty))
			{
				return MissingKeys<Contracts.Result>();
			}

			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("delete key-value entries");
			}

			RequestBuilder builder = CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.KeyValue)
				.SetPath("entries")
				.SetMethod(RESTMethod.DELETE);
			foreach (string key in keyList)
			{
				// Each key adds its own "path" parameter, so three keys put path into the query
				// three times in one request.
				builder.AddQuery("path", key);
			}

			// The builder is changed in place, so the auth header is set on it after all the keys
			// and awaited before sending.
			await builder.SetSessionAuthHeader().ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}

		public async Task<Contracts.Result> DeleteAll()
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("delete key-value entries");
			}

			// Deletes everything with all=true in a single request and needs no keys.
			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.KeyValue)
				.SetPath("entries")
				.SetMethod(RESTMethod.DELETE)
				.AddQuery("all", "true")
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}

		public Task<GetAllResult> Get(params string[] keys)
		{
			return Get((IEnumerable<string>)keys);
		}

		public async Task<GetAllResult> Get(IEnumerable<string> keys)
		{
			List<string> keyList = (keys ?? new string[0]).ToList();
			if (keyList.Count == 0 || keyList.Any(string.IsNullOrEmpty))
			{
				return MissingKeys<GetAllResult>();
			}

			// Validation happens here because Fetch treats an empty list as a request for every
			// entry.
			return await Fetch(keyList).ConfigureAwait(false);
		}

		/// <summary>
		/// A key the store does not hold gives a NotFound error.
		/// </summary>
		public async Task<GetResult> Get(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return MissingKeys<GetResult>();
			}

			// The key is sent alone, and its entry is then picked from the reply by exact key
			// comparison.
			GetAllResult all = await Fetch(new List<string> { key }).ConfigureAwait(false);
			GetResult result = all.CastTo<GetResult>();
			if (all.Success)
			{
				result.Entry = all.Entries.FirstOrDefault(e => e.Key == key);
				// A successful reply that lacks the key is turned into a failure with
				// NotFound.NoResource.
				if (result.Entry == null)
				{
					result.Success = false;
					result.Error = new Contracts.Error(NotFound.NoResource, "No entry for key " + key);
				}
			}

			return result;
		}

		public Task<GetAllResult> GetAll()
		{
			// An empty list adds no path parameter, which Fetch uses to read every entry.
			return Fetch(new List<string>());
		}

		public Task<Contracts.Result> Set(Dictionary<string, string> keyValuePairs)
		{
			// A null dictionary becomes empty and is then rejected as missing keys.
			return Set((keyValuePairs ?? new Dictionary<string, string>()).Select(kv => new Entry(kv.Key, kv.Value)));
		}

		public Task<Contracts.Result> Set(Entry entry)
		{
			return Set(new[] { entry });
		}

		public Task<Contracts.Result> Set(string key, string value)
		{
			return Set(new[] { new Entry(key, value) });
		}

		public async Task<Contracts.Result> Set(IEnumerable<Entry> entries)
		{
			List<Entry> entryList = (entries ?? new Entry[0]).ToList();
			// Only the keys are checked; a null Value is passed through and sent as it is.
			if (entryList.Count == 0 || entryList.Any(e => e == null || string.IsNullOrEmpty(e.Key)))
			{
				return MissingKeys<Contracts.Result>();
			}

			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("set key-value entries");
			}

			// All entries go in one PUT as an array of {path, value} objects.
			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.KeyValue)
				.SetPath("entries")
				.SetMethod(RESTMethod.PUT)
				.SetContentType(ContentType.JSON)
				.SetBody(entryList.Select(e => new KeyValuePairsRequest { path = e.Key, value = e.Value }).ToArray())
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}

		/// <summary>
		/// The entries for the keys, or every entry when no key is given.
		/// </summary>
		private async Task<GetAllResult> Fetch(List<string> keys)
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<GetAllResult>("read key-value entries");
			}

			RequestBuilder builder = CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.KeyValue)
				.SetPath("entries")
				.SetMethod(RESTMethod.GET);
			foreach (string key in keys)
			{
				builder.AddQuery("path", key);
			}

			await builder.SetSessionAuthHeader().ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			PRILALIOResponseParser<GetEntryResponse> parser = CreateResponseParser<GetEntryResponse>(response, fd);
			GetAllResult result = parser.GetResultObject<GetAllResult>();
			if (result.Success)
			{
				// Each returned entry keeps its timestamp; a reply without entries gives an empty
				// list.
				result.Entries = (parser.GetResponse().entries ?? new EntryResponse[0])
					.Select(e => new Entry(e.path, e.value, e.timestamp))
					.ToList();
			}

			return result;
		}

		/// <summary>
		/// The error shared by every overload when no usable key was given.
		/// </summary>
		private static T MissingKeys<T>() where T : Contracts.Result, new()
		{
			return new T
			{
				Success = false,
				Error = new Contracts.Error(InvalidInput.MissingParameter, "At least one non-empty key is required")
			};
		}
	}
}
