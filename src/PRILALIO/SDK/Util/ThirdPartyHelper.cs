using System;
using System.IO;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Internal.Service.Generic;

namespace PRILALIO.SDK.Util
{
	/// <summary>
	/// Device queries that differ per platform; on desktop they go through System.IO.
	/// </summary>
	internal static class ThirdPartyHelper
	{
		/// <summary>
		/// Free and total bytes of the drive holding path; zero for both when the drive cannot be
		/// read.
		/// </summary>
		internal static IStorageInformation GetDeviceStorageInformation(string path, ILogger logger)
		{
			var info = new StorageInformation();
			try
			{
				string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
				var drive = new DriveInfo(Path.GetPathRoot(fullPath));
				info.AvailableFreeBytes = drive.AvailableFreeSpace;
				info.TotalBytes = drive.TotalSize;
			}
			catch (Exception e)
			{
				logger?.Log("Could not read storage information: " + e.Message, LogLevel.L2_Warning);
			}

			return info;
		}
	}
}
