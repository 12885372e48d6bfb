/*
 * Describes a mod's local copy: its local type, absolute folder path, content file or folder, and
 * thumbnail and screenshot file names.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class LocalData
    {
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<string>     ScreenshotsFilenames            { get; set; } = new List<string>();
        public Enums.LocalType  LocalType                       {get; set;}
        public string           FolderAbsolutePath              { get; set; }
        public string           ContentFileOrFolder             { get; set; }
        public string           ThumbnailFilename               { get; set; }
    }
}
