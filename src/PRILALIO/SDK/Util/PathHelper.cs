namespace PRILALIO.SDK.Util
{
    using System.IO;
    using System.Linq;

    public static class PathHelper
    {
        /// <summary>
        /// Sanitize strings so they could be used as valid file paths
        /// </summary>
        /// <param name="path">string to sanitize</param>
        /// <returns>the sanitized string</returns>
        internal static string SanitizePath(string path)
        {
            // '/' is first turned into the platform separator so that both separators split
            // segments. A null path throws.
            var split = path.Replace('/', Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            var newFileName = new string[split.Length];

            for (int i = 0; i < split.Length; i++)
            {
                // Each run of invalid file-name characters becomes '_'. A leading separator leaves
                // an empty first segment, which Path.Combine drops, so the result is relative.
                newFileName[i] = string.Join("_", split[i].Split(Path.GetInvalidFileNameChars()));
            }

            return Path.Combine(newFileName);
        }
    }
}
