using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    /// <summary>
    /// Class that represents a response from Legal agent when calling /documents.
    /// </summary>
    [Preserve]
    internal class DocumentListResponse : HTTPBodyBase
    {
        /// <summary>
        /// List of documents.
        /// </summary>
        [Preserve]
        public SimplifiedDocumentResponse[] documents { get; set; }
    }
}
