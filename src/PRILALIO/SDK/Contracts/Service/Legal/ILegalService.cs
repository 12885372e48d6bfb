using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Result;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Legal
{
    /// <summary>
    /// Fetches legal documents and tracks which ones the account has viewed. The language is
    /// optional on each fetch.
    /// </summary>
    public interface ILegalService
    {
        /// <summary>
        /// Download a specific document for the desired language
        /// </summary>
        /// <param name="title">Document's title; use static constants from <see cref="DocumentType"/></param>
        /// <param name="type">Document's type; use enum <see cref="Enums.DocumentType"/></param>
        Task<GetDocumentResult> DownloadDocument(string title, string type, Language? lang = default);

        /// <summary>
        /// Returns every notice document, where the other getters return a single document.
        /// </summary>
        Task<GetAllDocumentResult> GetNotices(Language? lang = default);

        /// <summary>
        /// Shortcut for the privacy document; the language defaults to null.
        /// </summary>
        Task<GetDocumentResult> GetPrivacy(Language? lang = default);

        /// <summary>
        /// Shortcut for the EULA; the language defaults to null.
        /// </summary>
        Task<GetDocumentResult> GetEula(Language? lang = default);

        /// <summary>
        /// Obtain and list all documents that have not yet been marked as viewed by the account
        /// </summary>
        Task<ListUnviewedResult> ListUnviewed();

        /// <summary>
        /// Mark a particular document as viewed by the account
        /// </summary>
        /// <param name="document">Document that has been read</param>
        Task<Contracts.Result> MarkAsViewed(Document document);

        /// <summary>
        /// Mark a particular document as viewed by the account.
        /// </summary>
        /// <remarks>See static constants from <see cref="DocumentType"/> for a list of pre-defined titles.</remarks>
        /// <param name="title">Document's title; use static constants from <see cref="DocumentType"/></param>
        /// <param name="type">Document's type; use static constant <see cref="Enums.DocumentType"/></param>
        Task<Contracts.Result> MarkAsViewed(string title, string type);
    }
}
