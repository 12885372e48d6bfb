/*
 * Wraps an IDiskIO with path resolution, per-file locking and error-to-status mapping. String
 * paths go through the path factory; FilePath values map to fixed file names in the default cache
 * folder. Reads, writes, appends and deletes run inside Locked, which takes the writer lock for
 * the resolved full path, so even reads of one file are serialised. Directory and listing
 * operations, and the raw stream factories, skip the lock. Every failure, thrown or detected,
 * becomes a FileIOStatus whose DiskIOError is chosen by ToStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Internal.Enums;
using TinyJson;

namespace PRILALIO.SDK.Internal.Util
{
	/// <summary>
	/// File access for the SDK through the configured IDiskIO. Relative paths resolve under the
	/// path factory's root, FilePath values to files in the default cache folder. Every
	/// operation holds the file's lock from Context.DiskFileLocks and reports failures in its
	/// status instead of throwing.
	/// </summary>
	internal class FileIO : IFileIO
	{
		private readonly Context _context;
		private readonly IPathFactory _pathFactory;
		/// <summary>
		/// Chosen lazily on first access unless a caller assigns one.
		/// </summary>
		private IDiskIO _diskIO;

		public FileIO(Context context, IPathFactory pathFactory)
		{
			_context = context;
			_pathFactory = pathFactory;
		}

		/// <summary>
		/// Null falls back to the default for the running system.
		/// </summary>
		public IDiskIO DiskIO
		{
			get
			{
				if (_diskIO == null)
				{
					// Windows gets DiskIODefaultWindows; every other system gets DiskIODefault.
					_diskIO = OperatingSystem.IsWindows() ? new DiskIODefaultWindows() : (IDiskIO)new DiskIODefault();
				}

				return _diskIO;
			}
			// Assigning null makes the next read pick the system default again.
			set { _diskIO = value; }
		}

		public string GetPath(FilePath path)
		{
			return _pathFactory.GetDefaultCachePath(GetFileName(path));
		}

		private static string GetFileName(FilePath path)
		{
			switch (path)
			{
				case FilePath.StateCache: return "state_cache.json";
				case FilePath.SessionId: return "session_id.txt";
				case FilePath.SessionData: return "session_data.json";
				case FilePath.LegalCache: return "legal_cache.json";
				case FilePath.PlayerData: return "player_data.json";
				case FilePath.AchievementsMetadata: return "achievements_metadata.json";
				case FilePath.AchievementsImagedata: return "achievements_images.json";
				// A FilePath with no case here maps to a file named "none" in the cache folder.
				default: return "none";
			}
		}

		/// <summary>
		/// Every string path passes through here, so lock keys and existence checks always use the
		/// resolved full path.
		/// </summary>
		private string Resolve(string path)
		{
			return _pathFactory.GetPath(path);
		}

		#region Streams

		/// <summary>
		/// The stream is returned without taking the file lock, and the caller must dispose it.
		/// </summary>
		public Stream CreateReadStream(string path, FlowData flowData = null)
		{
			return DiskIO.CreateFileStream(Resolve(path), FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// Creates or truncates the file, creating its folder first.
		/// </summary>
		public Stream CreateWriteStream(string path, FlowData flowData = null)
		{
			string fullPath = Resolve(path);
			EnsureDirectory(fullPath);
			return DiskIO.CreateFileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None);
		}

		public Stream CreateReadWriteStream(string path, FlowData flowData = null)
		{
			string fullPath = Resolve(path);
			EnsureDirectory(fullPath);
			// OpenOrCreate keeps any existing content, unlike CreateWriteStream, which truncates.
			return DiskIO.CreateFileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
		}

		#endregion

		#region Read

		public Task<OperationResult<string>> ReadText(FilePath path, FlowData flowData = null)
		{
			return ReadText(GetPath(path), flowData);
		}

		public async Task<OperationResult<string>> ReadText(string path, FlowData flowData = null)
		{
			OperationResult<byte[]> bytes = await ReadBytes(path, flowData).ConfigureAwait(false);
			// A failed read passes its status through with a null Result; the bytes are decoded as
			// UTF-8 only on success.
			return new OperationResult<string>
			{
				Status = bytes.Status,
				Result = bytes.Status.Success ? Encoding.UTF8.GetString(bytes.Result) : null
			};
		}

		public async Task<OperationResult<byte[]>> ReadBytes(string path, FlowData flowData = null)
		{
			string fullPath = Resolve(path);
			var result = new OperationResult<byte[]>();
			result.Status = await Locked(fullPath, async () =>
			{
				// A missing file is reported as FileNotFound directly, without throwing.
				if (!DiskIO.PathExists(fullPath))
				{
					return Failure(DiskIOError.FileNotFound, "File not found: " + fullPath);
				}

				using (Stream stream = DiskIO.CreateFileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (var memory = new MemoryStream())
				{
					await stream.CopyToAsync(memory).ConfigureAwait(false);
					// Result is set only after the whole file has been copied, so a failure
					// mid-read leaves it null.
					result.Result = memory.ToArray();
				}

				return Ok();
			}, flowData).ConfigureAwait(false);
			return result;
		}

		public Task<OperationResult<T>> ReadJSON<T>(FilePath path, FlowData flowData = null)
		{
			return ReadJSON<T>(GetPath(path), flowData);
		}

		public async Task<OperationResult<T>> ReadJSON<T>(string path, FlowData flowData = null)
		{
			OperationResult<string> text = await ReadText(path, flowData).ConfigureAwait(false);
			var result = new OperationResult<T> { Status = text.Status };
			if (!text.Status.Success)
			{
				return result;
			}

			try
			{
				// A parse failure is logged as a warning and turned into DiskIOError.Error with
				// the exception message, leaving Result at its default.
				result.Result = text.Result.FromJson<T>();
			}
			catch (Exception e)
			{
				Log("Could not parse JSON file " + path + ": " + e.Message, LogLevel.L2_Warning, flowData);
				result.Status = Failure(DiskIOError.Error, e.Message);
			}

			return result;
		}

		#endregion

		#region Write

		public Task<FileIOStatus> Write(string path, Stream data, FlowData flowData = null)
		{
			return WriteStream(path, data, FileMode.Create, flowData);
		}

		public Task<FileIOStatus> Write(FilePath path, string data, FlowData flowData = null)
		{
			// A null string writes an empty file, which truncates any existing content.
			return WriteStream(GetPath(path), new MemoryStream(Encoding.UTF8.GetBytes(data ?? "")), FileMode.Create, flowData);
		}

		public Task<FileIOStatus> WriteJSON(FilePath path, object data, FlowData flowData = null)
		{
			return WriteJSON(GetPath(path), data, flowData);
		}

		public Task<FileIOStatus> WriteJSON(string path, object data, FlowData flowData = null)
		{
			return WriteStream(path, new MemoryStream(Encoding.UTF8.GetBytes(data.ToJson())), FileMode.Create, flowData);
		}

		public Task<FileIOStatus> Append(string path, Stream data, FlowData flowData = null)
		{
			// The same locked path as Write, except that FileMode.Append keeps existing bytes and
			// adds the data at the end.
			return WriteStream(path, data, FileMode.Append, flowData);
		}

		public Task<FileIOStatus> Append(FilePath path, string data, FlowData flowData = null)
		{
			return WriteStream(GetPath(path), new MemoryStream(Encoding.UTF8.GetBytes(data ?? "")), FileMode.Append, flowData);
		}

		private Task<FileIOStatus> WriteStream(string path, Stream data, FileMode mode, FlowData flowData)
		{
			string fullPath = Resolve(path);
			return Locked(fullPath, async () =>
			{
				EnsureDirectory(fullPath);
				using (Stream stream = DiskIO.CreateFileStream(fullPath, mode, FileAccess.Write, FileShare.None))
				{
					// The data is copied from the source stream's current position. The source
					// stream is not disposed here, so its owner must dispose it.
					await data.CopyToAsync(stream).ConfigureAwait(false);
				}

				return Ok();
			}, flowData);
		}

		#endregion

		#region Files and folders

		public Task<FileIOStatus> Delete(FilePath path)
		{
			return Delete(GetPath(path));
		}

		public Task<FileIOStatus> Delete(string path)
		{
			string fullPath = Resolve(path);
			// A null FlowData is passed, so a failed delete is logged without a flow.
			return Locked(fullPath, () =>
			{
				DiskIO.Delete(fullPath);
				return Task.FromResult(Ok());
			}, null);
		}

		public Task<FileIOStatus> DeleteDirectory(string path, bool recursive = false)
		{
			string fullPath = Resolve(path);
			// This runs synchronously and without the file lock; exceptions become statuses
			// through Catch.
			return Guarded(() => DiskIO.DeleteDirectory(fullPath, recursive));
		}

		public Task<FileIOStatus> CreateDirectory(string path)
		{
			string fullPath = Resolve(path);
			return Guarded(() => DiskIO.CreateDirectory(fullPath));
		}

		public Task<OperationResult<List<string>>> ListDirectories(string path)
		{
			string fullPath = Resolve(path);
			var result = new OperationResult<List<string>>();
			// Result is assigned inside the lambda, so it stays null when the listing throws.
			result.Status = Catch(() => result.Result = DiskIO.ListDirectories(fullPath));
			return Task.FromResult(result);
		}

		public Task<OperationResult<List<string>>> ListFiles(string path)
		{
			string fullPath = Resolve(path);
			var result = new OperationResult<List<string>>();
			result.Status = Catch(() => result.Result = DiskIO.ListFiles(fullPath));
			return Task.FromResult(result);
		}

		/// <summary>
		/// Moves a file or a folder; the target's folder is created first.
		/// </summary>
		public Task<FileIOStatus> Move(string sourcePath, string targetPath)
		{
			string source = Resolve(sourcePath);
			string target = Resolve(targetPath);
			return Guarded(() =>
			{
				if (!DiskIO.PathExists(source))
				{
					// Throwing here lets ToStatus map a missing source to FileNotFound.
					throw new FileNotFoundException("Source not found", source);
				}

				EnsureDirectory(target);
				DiskIO.Move(source, target);
			});
		}

		public bool PathExists(string path)
		{
			return DiskIO.PathExists(Resolve(path));
		}

		public bool PathExists(FilePath path)
		{
			return DiskIO.PathExists(GetPath(path));
		}

		#endregion

		#region Helpers

		private void EnsureDirectory(string fullPath)
		{
			string directory = DiskIO.GetDirectoryName(fullPath);
			// The folder is created only when a directory part exists; a bare file name has none.
			if (!string.IsNullOrEmpty(directory) && !DiskIO.PathExists(directory))
			{
				DiskIO.CreateDirectory(directory);
			}
		}

		private async Task<FileIOStatus> Locked(string fullPath, Func<Task<FileIOStatus>> operation, FlowData flowData)
		{
			// The lock is keyed by the full path, so different relative paths that resolve to the
			// same file share one lock. The writer lock is taken for every operation, reads
			// included.
			AsyncReaderWriterLock fileLock = Context.DiskFileLocks.FetchLock(fullPath);
			await fileLock.AcquireWriterLock().ConfigureAwait(false);
			try
			{
				return await operation().ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// Exceptions are logged at debug level only; the caller sees them as a failed
				// status.
				Log($"File operation on {fullPath} failed: {e.Message}", LogLevel.L1_Debug, flowData);
				return ToStatus(e);
			}
			finally
			{
				// The release sits in finally so a thrown operation never leaves the file locked.
				fileLock.ReleaseWriterLock();
			}
		}

		private Task<FileIOStatus> Guarded(Action operation)
		{
			return Task.FromResult(Catch(operation));
		}

		private static FileIOStatus Catch(Action operation)
		{
			try
			{
				operation();
				return Ok();
			}
			catch (Exception e)
			{
				return ToStatus(e);
			}
		}

		private static FileIOStatus Ok()
		{
			return new FileIOStatus { Success = true };
		}

		private static FileIOStatus Failure(DiskIOError error, string message)
		{
			return new FileIOStatus { Success = false, ErrorCode = error, Message = message };
		}

		private static FileIOStatus ToStatus(Exception e)
		{
			const int HR_ERROR_DISK_FULL = unchecked((int)0x80070070);
			const int HR_ERROR_HANDLE_DISK_FULL = unchecked((int)0x80070027);

			switch (e)
			{
				case FileNotFoundException _:
				case DirectoryNotFoundException _:
					return Failure(DiskIOError.FileNotFound, e.Message);
				case UnauthorizedAccessException _:
				case SecurityException _:
					return Failure(DiskIOError.NotAllowed, e.Message);
				// The disk-full HRESULTs must be tested before the general IOException case, or
				// they would be reported as IOError.
				case IOException io when io.HResult == HR_ERROR_DISK_FULL || io.HResult == HR_ERROR_HANDLE_DISK_FULL:
					return Failure(DiskIOError.OutOfSpace, e.Message);
				case IOException _:
					return Failure(DiskIOError.IOError, e.Message);
				default:
					return Failure(DiskIOError.Error, e.Message);
			}
		}

		private void Log(string msg, LogLevel level, FlowData flowData)
		{
			// With no context, the log message is dropped.
			_context?.Log(msg, level, flowData);
		}

		#endregion
	}
}
