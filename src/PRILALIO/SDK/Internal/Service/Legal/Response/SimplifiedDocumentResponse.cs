using PRILALIO.SDK.Contracts.Attributes;
using System;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    /// <summary>
    /// Class that represents a response from Legal Agent with a simplified
    /// document representation.
    /// </summary>
    [Preserve]
    internal class SimplifiedDocumentResponse
    {
        /// <summary>
        /// Title.
        /// </summary>
        [Preserve]
        public string title { get; set; }

        /// <summary>
        /// Type.
        /// </summary>
        [Preserve]
        public string type { get; set; }

        /// <summary>
        /// Required.
        /// </summary>
        [Preserve]
        public bool required { get; set; }

        /// <summary>
        /// Show once after install.
        /// </summary>
        [Preserve]
        public bool showOncePerInstall { get; set; }
    }
}
