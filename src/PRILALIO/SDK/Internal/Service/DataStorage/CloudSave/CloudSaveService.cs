/*
 * Manages the player's cloud files through a two-step exchange: a session-authenticated request to
 * the CloudSave host returns a transfer URL, and a second request without the session header
 * streams the bytes to or from that URL through a chunk handler. Downloads land in a uniquely
 * named temp file that replaces the target only after a 2xx reply, so a transfer that fails or
 * answers 304 leaves the target file untouched. Every transfer is removed from the HTTP layer's
 * ongoing list in a finally block, whatever the outcome. The batch delete overloads funnel into
 * the single-path Delete, one request per file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave
{
	/// <summary>
	/// The player's cloud files. Local paths are relative to the cloud saves folder of the path
	/// factory; remote paths name the file in the player's cloud space for this game. Upload and
	/// download first ask the backend for a transfer URL, then move the bytes with a streamed
	/// PUT or GET to that URL (tracked as a CloudSaves transfer).
	/// </summary>
	[Preserve]
	internal class CloudSaveService : InternalService, ICloudSaveService
	{
		/// <summary>
		/// Resolves the relative local paths and the temp file paths that Download and Upload use.
		/// </summary>
		private readonly IPathFactory _pathFactory;

		[Preserve]
		public CloudSaveService(Context context, IPathFactory pathFactory) : base("CloudSave", context)
		{
			_pathFactory = pathFactory;
		}

		public Task<Contracts.Result> Delete(Entry entry)
		{
			// A null entry becomes a null path, which Delete(string) rejects through MissingPath.
			return Delete(entry?.Path);
		}

		public Task<Contracts.Result> Delete(IEnumerable<Entry> entries)
		{
			// A null sequence becomes an empty array and fails as a missing path; a null element
			// becomes a null path that fails when its turn comes, after the earlier files have
			// already been deleted.
			return Delete((entries ?? new Entry[0]).Select(e => e?.Path).ToArray());
		}

		/// <summary>
		/// Deletes the files one by one and stops at the first failure.
		/// </summary>
		public async Task<Contracts.Result> Delete(params string[] remotePaths)
		{
			// Checked here so the loop below runs at least once and result is never returned as
			// null.
			if (remotePaths == null || remotePaths.Length == 0)
			{
				return MissingPath<Contracts.Result>();
			}

			Contracts.Result result = null;
			foreach (string remotePath in remotePaths)
			{
				// With a single string argument this binds to Delete(string), not back to this
				// params overload, so each path costs exactly one request.
				result = await Delete(remotePath).ConfigureAwait(false);
				if (!result.Success)
				{
					return result;
				}
			}

			return result;
		}

		public async Task<Contracts.Result> Delete(string remotePath)
		{
			var fd = new FlowData();
			// The path is validated before the login check, so an empty path fails without
			// touching the network.
			if (string.IsNullOrEmpty(remotePath))
			{
				return MissingPath<Contracts.Result>();
			}

			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("delete a cloud file");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.CloudSave)
				.SetPath("files")
				.SetMethod(RESTMethod.DELETE)
				.AddQuery("path", remotePath)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}

		/// <summary>
		/// Downloads remotePath to relativePath. With an etag equal to the remote file's, the
		/// backend answers 304 and the local file is left as it is.
		/// </summary>
		public async Task<DownloadResult> Download(string remotePath, string relativePath, string etag = null)
		{
			var fd = new FlowData();
			if (string.IsNullOrEmpty(remotePath) || string.IsNullOrEmpty(relativePath))
			{
				return MissingPath<DownloadResult>();
			}

			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<DownloadResult>("download a cloud file");
			}

			// Step one asks for a download URL; a failure here returns before any local file is
			// created.
			RequestBuilder linkBuilder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.CloudSave)
				.SetPath("files/download")
				.SetMethod(RESTMethod.POST)
				.AddQuery("path", remotePath)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response linkResponse = await linkBuilder.Send().ConfigureAwait(false);
			PRILALIOResponseParser<DownloadResponse> linkParser = CreateResponseParser<DownloadResponse>(linkResponse, fd);
			DownloadResult result = linkParser.GetResultObject<DownloadResult>();
			if (!result.Success)
			{
				return result;
			}

			// A GUID in "N" format (32 hex digits, no hyphens) gives each download its own temp
			// file, so parallel downloads never write to the same file.
			string targetPath = _pathFactory.GetCloudSavesPath(relativePath);
			string tempPath = _pathFactory.GetTempPath(Guid.NewGuid().ToString("N"));
			var transfer = new TransferStatus(ETransferType.Download, ETransferServiceType.CloudSaves, remotePath);
			Network.Models.Response fileResponse;
			try
			{
				// The using block closes the temp stream before the status is examined, so the
				// file can afterwards be deleted or moved.
				using (Stream stream = _context.FileIO.CreateWriteStream(tempPath, fd))
				{
					// The chunk size falls back to 32 * 1024 = 32768 bytes when the config sets
					// none.
					var chunkHandler = new DownloadChunkHandler(transfer, _context.Config.ChunkSize ?? 32 * 1024, stream,
						tempPath, false, true, _context.Events as SDK.Events.IInternalEventHub);
					// Step two uses the returned uri as the path with HostType.None and carries no
					// session header; an etag from the caller is sent as If-None-Match.
					RequestBuilder fileBuilder = CreateRequestBuilder(fd)
						.SetHostType(HostTypes.HostType.None)
						.SetPath(linkParser.GetResponse().uri)
						.SetMethod(RESTMethod.GET)
						.SetContentType(ContentType.OctetStream)
						.SetChunkHandler(chunkHandler);
					if (!string.IsNullOrEmpty(etag))
					{
						fileBuilder.AddHeader("If-None-Match", etag);
					}

					fileResponse = await fileBuilder.Send().ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				await _context.FileIO.Delete(tempPath).ConfigureAwait(false);
				return new DownloadResult
				{
					Success = false,
					Error = new Contracts.Error(InternalError.FileIOError, "Could not write the downloaded file", e.Message)
				};
			}
			finally
			{
				// Runs on every way out of the try, so the transfer leaves the ongoing list even
				// after an exception.
				_context.HTTP.RemoveOngoingTransfer(ETransferType.Download, ETransferServiceType.CloudSaves, remotePath);
			}

			// 304 means the caller's etag still matches: the empty temp file is dropped and that
			// etag is echoed back with Size 0.
			if (fileResponse.StatusCode == 304)
			{
				await _context.FileIO.Delete(tempPath).ConfigureAwait(false);
				return new DownloadResult { Success = true, Etag = etag, RelativePath = relativePath, Size = 0 };
			}

			if (fileResponse.StatusCode < 200 || fileResponse.StatusCode > 299)
			{
				await _context.FileIO.Delete(tempPath).ConfigureAwait(false);
				return CreateResponseParser(fileResponse, fd).GetResultObject<DownloadResult>();
			}

			// The existing target is deleted before the move; if the move then fails, the temp
			// file is deleted as well, so neither copy remains.
			await _context.FileIO.Delete(targetPath).ConfigureAwait(false);
			FileIOStatus moved = await _context.FileIO.Move(tempPath, targetPath).ConfigureAwait(false);
			if (!moved.Success)
			{
				await _context.FileIO.Delete(tempPath).ConfigureAwait(false);
				return moved.ToResult<DownloadResult>();
			}

			// Size is the byte count the chunk handler recorded, and Etag comes from the file
			// reply, not from the link reply.
			return new DownloadResult
			{
				Success = true,
				RequestId = result.RequestId,
				Etag = GetHeader(fileResponse, "ETag"),
				RelativePath = relativePath,
				Size = (int)transfer.ProcessedBytes
			};
		}

		public async Task<ListEntriesResult> ListEntries()
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<ListEntriesResult>("list the cloud files");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.CloudSave)
				.SetPath("files")
				.SetMethod(RESTMethod.GET)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			PRILALIOResponseParser<ListResponse> parser = CreateResponseParser<ListResponse>(response, fd);
			ListEntriesResult result = parser.GetResultObject<ListEntriesResult>();
			if (result.Success)
			{
				// A missing list becomes an empty Entries list; on failure Entries is left unset.
				result.Entries = (parser.GetResponse().list ?? new EntryResponse[0]).Select(e => ToEntry(e, fd)).ToList();
			}

			return result;
		}

		/// <summary>
		/// Uploads relativePath as remotePath; a public file can be read by anyone with its Url.
		/// </summary>
		public async Task<UploadResult> Upload(string relativePath, string remotePath, bool @public = false)
		{
			var fd = new FlowData();
			if (string.IsNullOrEmpty(remotePath) || string.IsNullOrEmpty(relativePath))
			{
				return MissingPath<UploadResult>();
			}

			string sourcePath = _pathFactory.GetCloudSavesPath(relativePath);
			// The local file is checked before the login and before any request, so a missing
			// source fails without touching the network.
			if (!_context.FileIO.PathExists(sourcePath))
			{
				return new UploadResult
				{
					Success = false,
					Error = new Contracts.Error(InternalError.FileIOError, "No local file " + relativePath)
				};
			}

			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<UploadResult>("upload a cloud file");
			}

			// The public flag is sent as the literal string "true" or "false".
			RequestBuilder linkBuilder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.CloudSave)
				.SetPath("files/upload")
				.SetMethod(RESTMethod.POST)
				.AddQuery("path", remotePath)
				.AddQuery("public", @public ? "true" : "false")
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response linkResponse = await linkBuilder.Send().ConfigureAwait(false);
			PRILALIOResponseParser<UploadResponse> linkParser = CreateResponseParser<UploadResponse>(linkResponse, fd);
			UploadResult result = linkParser.GetResultObject<UploadResult>();
			if (!result.Success)
			{
				return result;
			}

			string uri = linkParser.GetResponse().uri;
			var transfer = new TransferStatus(ETransferType.Upload, ETransferServiceType.CloudSaves, remotePath);
			Network.Models.Response uploadResponse;
			try
			{
				// The upload content disposes the stream once it has been sent.
				Stream stream = _context.FileIO.CreateReadStream(sourcePath, fd);
				// The total size is set from the stream length before sending, so the transfer
				// knows how many bytes to expect.
				transfer.SetSize((ulong)stream.Length);
				var chunkHandler = new UploadChunkHandler(transfer, _context.Config.ChunkSize ?? 32 * 1024, stream, sourcePath);
				uploadResponse = await CreateRequestBuilder(fd)
					.SetHostType(HostTypes.HostType.None)
					.SetPath(uri)
					.SetMethod(RESTMethod.PUT)
					.SetContentType(ContentType.OctetStream)
					.SetChunkHandler(chunkHandler)
					.Send()
					.ConfigureAwait(false);
			}
			catch (Exception e)
			{
				return new UploadResult
				{
					Success = false,
					Error = new Contracts.Error(InternalError.FileIOError, "Could not read the local file", e.Message)
				};
			}
			finally
			{
				// As in Download, the ongoing transfer is removed whether the PUT succeeded,
				// failed or threw.
				_context.HTTP.RemoveOngoingTransfer(ETransferType.Upload, ETransferServiceType.CloudSaves, remotePath);
			}

			if (uploadResponse.StatusCode < 200 || uploadResponse.StatusCode > 299)
			{
				return CreateResponseParser(uploadResponse, fd, false).GetResultObject<UploadResult>();
			}

			// The returned Url is the transfer URL without its query string: for "a/b?x=1" IndexOf
			// gives 3 and the Url is "a/b"; a URL without "?" is used whole.
			int query = uri.IndexOf('?');
			return new UploadResult
			{
				Success = true,
				RequestId = result.RequestId,
				Etag = GetHeader(uploadResponse, "ETag"),
				Url = query < 0 ? uri : uri.Substring(0, query)
			};
		}

		/// <summary>
		/// Deletes the local cloud saves folder, e.g. after the player logged out.
		/// </summary>
		internal async Task<Contracts.Result> CleanUpCloudSavesFromDisk()
		{
			// A folder that does not exist counts as already cleaned up; otherwise it is deleted
			// recursively and the FileIO status is turned into a Result.
			string root = _pathFactory.GetCloudSavesPath();
			if (!_context.FileIO.PathExists(root))
			{
				return Contracts.Result.ResultSuccessful();
			}

			FileIOStatus status = await _context.FileIO.DeleteDirectory(root, true).ConfigureAwait(false);
			return status.ToResult();
		}

		private Entry ToEntry(EntryResponse e, FlowData fd)
		{
			// Hash is taken from the reply's etag, and both timestamps go through ParseDateTime
			// with ListEntries as the caller name.
			return new Entry
			{
				Hash = e.etag,
				Path = e.path,
				IsPublic = e.@public,
				UserAgent = e.user_agent,
				Modified = ParseDateTime(e.modified, nameof(ListEntries), "modified", fd),
				Id = e.id,
				IsOfficial = e.official,
				Owner = e.owner,
				ContentLength = e.content_length,
				Game = e.game,
				Created = ParseDateTime(e.created, nameof(ListEntries), "created", fd)
			};
		}

		/// <summary>
		/// Case-insensitive header lookup; the first match wins and null means the header is
		/// absent.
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

		/// <summary>
		/// One error shape for every missing or empty path argument, built as whichever Result
		/// subtype the caller returns.
		/// </summary>
		private static T MissingPath<T>() where T : Contracts.Result, new()
		{
			return new T
			{
				Success = false,
				Error = new Contracts.Error(InvalidInput.MissingParameter, "A local and a remote path are required")
			};
		}
	}
}
