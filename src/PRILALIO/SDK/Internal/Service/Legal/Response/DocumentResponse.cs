using PRILALIO.SDK.Contracts.Attributes;
using System;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    /// <summary>
    /// Class that represents a response from Legal Agent with a document.
    /// </summary>
    [Preserve]
    internal class DocumentResponse
    {
        /// <summary>
        /// Title of document.
        /// </summary>
        [Preserve]
        public string title { get; set; }

        /// <summary>
        /// Type of document (disclaimer, tos etc).
        /// </summary>
        [Preserve]
        public string type { get; set; }

        /// <summary>
        /// Text of document.
        /// </summary>
        [Preserve]
        public string text { get; set; }

        /// <summary>
        /// Langauge of document content.
        /// </summary>
        [Preserve]
        public string language { get; set; }

        /// <summary>
        /// Url to document web site.
        /// </summary>
        [Preserve]
        public string url { get; set; }
    }
}
