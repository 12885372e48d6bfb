/*
 * Fixed build identification strings. The getters return the full version, revision and build
 * time, which Context writes to its info file and sends in HTTP headers. The separate part fields
 * are not read by these getters.
 */
namespace PRILALIO.SDK
{
	public static class SDKVersion
	{
		public static readonly string MajorVersion = "1";
		public static readonly string MinorVersion = "9";
		public static readonly string PatchVersion = "0";
		public static readonly string RevisionVersion = "62c658c3";
		public static readonly string Version = "1.9.0";
		public static readonly string BuildTime = "2023-06-30T09:00:46Z UTC";

		public static string GetVersion()
		{
			return Version;
		}

		public static string GetBuildTime()
		{
			return BuildTime;
		}

		public static string GetRevisionVersion()
		{
			return RevisionVersion;
		}
	}
}
