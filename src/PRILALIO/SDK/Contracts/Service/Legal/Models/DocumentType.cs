/*
 * String titles for notice, privacy and EULA documents, passed as the title to ILegalService
 * calls.
 */
namespace PRILALIO.SDK.Contracts.Service.Legal.Models
{
    public static class DocumentType
    {
        public const string Notice = "notice";
        public const string Privacy = "privacy";
        public const string Eula = "eula";
    }
}
