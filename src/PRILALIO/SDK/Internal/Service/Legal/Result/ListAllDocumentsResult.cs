using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Service.Legal.Models;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Legal.Result
{
    /// <summary>
    /// Result for <see cref="LegalService.ListAllDocuments"/>.
    /// </summary>
    [Preserve]
    internal class ListAllDocumentsResult : PRILALIO.SDK.Contracts.Result
    {
        /// <summary>
        /// List of all documents that are available for display. 
        /// </summary>
        [Preserve]
        public List<DocumentFrontpage> Documents { get; set; }
    }
}
