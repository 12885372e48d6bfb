using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    /// <summary>
    /// Class that represents a response from the legal agent with a document.
    /// </summary>
    [Preserve]
    internal class GetDocumentResponse : HTTPBodyBase
    {
        /// <summary>
        /// Document.
        /// </summary>
        [Preserve]
        public DocumentResponse document { get; set; }
    }
}
