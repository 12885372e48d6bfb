/*
 * Result carrying an etag and a URL, both strings that are null by default.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result
{
	[Preserve]
	public class UploadResult : Contracts.Result
	{
		[Preserve]
		public string Etag { get; set; }
		[Preserve]
		public string Url { get; set; }
	}
}
