/*
 * Result with a size, an etag and a relative path; Size is an int, so it defaults to 0.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result
{
	[Preserve]
	public class DownloadResult : Contracts.Result
	{
		[Preserve]
		public int Size { get; set; }
		[Preserve]
		public string Etag { get; set; }
		[Preserve]
		public string RelativePath { get; set; }
	}
}
