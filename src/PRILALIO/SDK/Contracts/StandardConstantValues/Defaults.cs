using System.Globalization;

namespace PRILALIO.SDK.Contracts.StandardConstantValues
{
    /// <summary>
    /// Common default values for the SDK.
    /// </summary>
    public static class Defaults
    {
        /// <summary>
        /// In bytes; the same size as the download read buffer.
        /// </summary>
        public const int MinRecommendedChunkSize = 32768;
        /// <summary>
        /// Invariant culture keeps formatted log and status text the same on every locale.
        /// </summary>
        public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
    }
}
