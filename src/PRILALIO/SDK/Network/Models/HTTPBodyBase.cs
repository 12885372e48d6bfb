/*
 * Plain data shapes for a JSON-style HTTP reply body: top-level request, result and error text
 * fields, plus a nested error object split into category, subcategory and detail.
 */
namespace PRILALIO.SDK.Network.Models
{
    public class HTTPBodyBase
    {
        public string requestId { get; set; }
        public string result { get; set; }
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
        public string details { get; set; }
        public string message { get; set; }
        public HTTPBodyBaseError error { get; set; }

    }

    public class HTTPBodyBaseError
    {
        public string category { get; set; }
        public string subCategory { get; set; }
        public string detail { get; set; }
        /// <summary>
        /// Typed as object so an error payload of any shape can be held.
        /// </summary>
        public object data { get; set; }
    }
}
