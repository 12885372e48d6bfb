/*
 * Holds edits to a Wip entry keyed by guid; every field but guid and size is nullable, and size, a
 * ulong, reads 0 when unset.
 */
using System.Collections.Generic;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    // The API expects camel case
    public class UpdateWipData
    {
        public string guid { get; set; }
        public string? displayName { get; set; }
        public string? contentFileOrFolderName { get; set; }
        public string? shortDescription { get; set; }
        public string? longDescription { get; set; }
        public ulong size { get; set; }
        public string? thumbnailFilename { get; set; }
        public List<string>? screenshotsFilenames { get; set; }
        public List<ModTag>? tags { get; set; }
    }
}
