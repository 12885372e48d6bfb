/*
 * Reports the files a download produced: content file or folder, thumbnail and screenshot names.
 * The constructor leaves both single names null and starts the screenshot list empty, so callers
 * can add to it directly.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class DownloadResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public string ContentFileOrFolder { get; set; }
        [Preserve]
        public string ThumbnailFilename { get; set; }
        [Preserve]
        public List<string> ScreenshotsFilenames { get; set; }
        [Preserve]
        public DownloadResult()
        {
            ContentFileOrFolder = null;
            ThumbnailFilename = null;
            ScreenshotsFilenames = new List<string>();
        }
    }
}
