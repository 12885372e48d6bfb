using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
	/// <summary>
	/// Reads mod size values out of backend metadata dictionaries.
	/// </summary>
	internal static class MetadataExtensions
	{
		/// <summary>
		/// Tries to parse 'size_in_memory' from dictionary contained in the metadata wrapper object.
		/// Returns '0' if parsing fails or the field does not exist.
		/// Can log a debug message about backend sending invalid size and pass custom flow data for logging.
		/// </summary>
		public static ulong ParseSizeInMemory(this Dictionary<string, string> metadata,
		                                        int modId,
		                                        ILogger logger = null,
		                                        FlowData flowData = null)
		{
			// A missing key returns 0 without logging; only present but unparsable values are
			// logged.
			if(!metadata.ContainsKey("size_in_memory"))
			{
				return 0;
			}

			// Commas are stripped first so "1,048,576" parses as 1048576; a null value or a failed
			// parse leaves parsed at 0.
			if(!ulong.TryParse(metadata["size_in_memory"]?.Replace(",", ""), out ulong parsed))
			{
				logger?.Log($"Backend returned invalid size for mod id {modId}",
				            Contracts.Enums.LogLevel.L1_Debug,
				            flowData);
			}

			return parsed;
		}
	}
}
