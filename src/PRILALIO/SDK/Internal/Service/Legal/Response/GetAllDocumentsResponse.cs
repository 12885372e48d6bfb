using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    /// <summary>
    /// Class that represents a response from the Legal agent with a documents.
    /// </summary>
    [Preserve]
    internal class GetAllDocumentsResponse : HTTPBodyBase
    {
        /// <summary>
        /// Documents.
        /// </summary>
        [Preserve]
        public DocumentResponse[] documents { get; set; }
    }
}
