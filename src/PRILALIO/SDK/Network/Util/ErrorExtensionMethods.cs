/*
 * Builds a JSON failure body from an error sub-category enum and detail text, and lets the Error
 * model derive the category and sub-category names.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Network.Models;
using System;
using TinyJson;

namespace PRILALIO.SDK.Network.Util
{
    public static class ErrorExtensionMethods
    {
        public static string GenerateErrorBody(this Enum subCategory, string details)
        {
            // Only the category and sub-category come from the Error. The details text goes into
            // the body as given.
            var err = new Error(subCategory, details, "");
            return new HTTPBodyBase
            {
                result = "Failure",
                error = new HTTPBodyBaseError
                {
                    category = err.Category.ToString(),
                    subCategory = err.SubCategory.ToString(),
                    detail = details
                }
            }.ToJson();
        }
    }
}
