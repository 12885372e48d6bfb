/*
 * Translates an error code and message pair from the older API into one of the newer error enums.
 * A message that begins with one of the WildCardTransform prefixes is first reduced to that prefix
 * plus "*", so messages with variable tails can match a single TransformMap key. Lookup then tries
 * the exact (code, message) pair and, failing that, the (code, "") pair, which acts as the default
 * for that code. When neither key exists the result is BaseCategory.Undefined. Both tables are
 * static and are only read here.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Internal.Mapper
{
    internal class OldErrorToNewErrorMapper
    {
        /// <summary>
        /// Returns a boxed enum value drawn from TransformMap, or BaseCategory.Undefined. A null
        /// errorCode or errorMessage does not throw: the tuple is still a valid dictionary key, and
        /// because no entry has a null part the lookup falls through to the defaults.
        /// </summary>
        public static Enum Map(string errorCode, string errorMessage)
        {
            // A null message skips prefix reduction and can only match through the (code, "")
            // fallback.
            if (errorMessage!=null)
            {
                // Prefixes are tried in list order and the first match wins, so a message can be
                // reduced by at most one filter.
                foreach (string filter in WildCardTransform)
                {
                    if (errorMessage.StartsWith(filter))
                    {
                        // For example, "missing field email" becomes "missing field*", which with
                        // code "bad-input" matches the InvalidInput.AuthMissing entry. The rewrite
                        // depends only on the message, so a code without a wildcard key for that
                        // prefix gets no exact match and goes on to its default.
                        errorMessage = $"{filter}*";
                        // Stops after the first match so the reduced message is not tested against
                        // later prefixes.
                        break;
                    }
                }
            }

            // Exact match on both parts. For example, ("internal-error", "Provided rating value is
            // not allowed.") yields InvalidInput.InvalidFormat instead of the code's general
            // InternalError.InternalError.
            Tuple<string, string> myKey = new Tuple<string, string>(errorCode, errorMessage);
            if (TransformMap.ContainsKey(myKey)) return TransformMap[myKey];

            // Code-only fallback. For example, ("not-authorized", "Token gone") has no exact
            // entry, so ("not-authorized", "") gives NotAuthorized.ForbiddenAccess. A code such as
            // "bad-input" has no empty-message entry, so an unlisted message with that code
            // reaches the final return.
            myKey = new Tuple<string, string>(errorCode, "");
            if (TransformMap.ContainsKey(myKey)) return TransformMap[myKey];

            // Reached when neither the exact pair nor the code's default is in the table,
            // including an unknown or null code.
            return BaseCategory.Undefined;
        }

        /// <summary>
        ///     Some API endpoints return variable fields in their error messages. This is a marking for the mapper to
        ///     only track the setence start as these are the steady elements in the message
        /// </summary>
        private static readonly List<string> WildCardTransform = new List<string>()
        {
            "found no account connected to",
            "Document ",
            "Invalid language, must be ISO 639-1:",
            "missing field",
            "Invalid name:",
        };
        
        /// <summary>
        ///     TRANSFORM OLD PRILALIO-API TO NEW ERRORS.
        /// </summary>
        private static Dictionary<Tuple<string, string>, Enum> TransformMap
         = new Dictionary<Tuple<string, string>, Enum>()
        {
            // NOT AUTHORIZED
            {new Tuple<string, string>("not-authorized", ""), NotAuthorized.ForbiddenAccess},
            {new Tuple<string, string>("not-authorized", "Not authorized"), NotAuthorized.ForbiddenAccess},
            {new Tuple<string, string>("not-authorized", "Unauthorized"), NotAuthorized.ForbiddenAccess},
            {new Tuple<string, string>("not-authorized", "Expired session token."), NotAuthorized.ExpiredSessionToken},
            {new Tuple<string, string>("not-authorized", "Expired refresh token."), NotAuthorized.ExpiredRefreshToken},
            {new Tuple<string, string>("not-authorized", "No existing account"), NotAuthorized.ForbiddenAccess},
            {new Tuple<string, string>("not-authorized", "found no account connected to*"), NotAuthorized.ForbiddenAccess},
            {new Tuple<string, string>("not-authorized", "User is not authorized to access this resource"), NotAuthorized.ForbiddenAccess},
            {new Tuple<string, string>("not-authorized", "A user is not authorized to manage given activation set."), NotFound.NoModPlayset},
            {new Tuple<string, string>("forbidden-task-query", "Forbidden task query"), NotAuthorized.ForbiddenAccess},
            
            // BAD INPUT, PARSE, TRANSFORM ISSUES
            {new Tuple<string, string>("bad-password-length", ""), InvalidInput.InvalidLength},
            {new Tuple<string, string>("parse-failure", ""), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("invalid-email", ""), BadUserInput.InvalidEmail},

            // NOT FOUND
            {new Tuple<string, string>("not-found", "Could not find document"), NotFound.NoDocument},
            {new Tuple<string, string>("not-found", "No matching document"), NotFound.NoDocument},
            {new Tuple<string, string>("not-found", "resource could not be found"), NotFound.NoResource},
            
            // DUPLICATE
            {new Tuple<string, string>("account-exists", ""), DuplicateEntry.AccountExists},
            
            // NOT AVAILABLE
            {new Tuple<string, string>("dynamodb-failure", ""), InternalError.DBError},
            
            // INVALID INPUT
            {new Tuple<string, string>("unsupported-account-details-keys", ""), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("missing-required-account-details-keys", ""), InvalidInput.MissingParameter},
            {new Tuple<string, string>("invalid-country-code", ""), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("invalid-language-code", ""), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("invalid-script-code", ""), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("invalid-ISO-8601-format", ""), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("internal-error", "Provided rating value is not allowed."), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("invalid-input-length", ""), InvalidInput.InvalidLength},
            {new Tuple<string, string>("ua", ""), BadUserInput.UA},
            
            
            // THIRD PARTY EXCEPTIONS
            {new Tuple<string, string>("third-party-exception", ""), InternalError.ThirdPartyException},

            
            
            
            // CATCH ALL

            {new Tuple<string, string>("duplicate-entry", "Document *"), DuplicateEntry.DocumentExists},
            {new Tuple<string, string>("session-does-not-exist", "there was no session found for the supplied input"), NotAuthorized.ExpiredSessionToken},
            {new Tuple<string, string>("internal-error", ""), InternalError.InternalError},
            {new Tuple<string, string>("bad-input", "Authorization header is not found"), InvalidInput.AuthMissing},
            {new Tuple<string, string>("bad-input", "Could not parse Authorization header => something wrong with session header"), InvalidInput.AuthMissing},
            {new Tuple<string, string>("bad-input", "Could not parse credentials from body"), InvalidInput.AuthMissing},
            {new Tuple<string, string>("bad-input", "Invalid language, must be ISO 639-1:*"), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("bad-input", "Missing required query parameters"), InvalidInput.MissingParameter},
            {new Tuple<string, string>("bad-input", "missing field*"), InvalidInput.AuthMissing},
            {new Tuple<string, string>("bad-input", "Missing document type"), InvalidInput.MissingParameter},
            {new Tuple<string, string>("bad-input", "Invalid name:*"), InvalidInput.InvalidFormat},
            {new Tuple<string, string>("bad-input", "Invalid header"), InvalidInput.InvalidHeader},
            {new Tuple<string, string>("bad-input", "User already registered"), DuplicateEntry.AccountExists},
            {new Tuple<string, string>("bad-input", "Missing email"), InvalidInput.MissingParameter},
            {new Tuple<string, string>("bad-input", "Email is not valid"), BadUserInput.InvalidEmail},
            {new Tuple<string, string>("bad-input", "Missing password"), InvalidInput.MissingParameter},
            {new Tuple<string, string>("bad-input", "Specified mod could not be found."), NotFound.NoMod},
            {new Tuple<string, string>("bad-input", "Some of the provided mods do not exist"), NotFound.NoMod},
            {new Tuple<string, string>("bad-input", "This mod can not be installed"), NotFound.NoModVersion},
            {new Tuple<string, string>("bad-input", "Attribute fileName.fileExtension is invalid. It should be *"), InvalidInput.InvalidType},
            {new Tuple<string, string>("bad-input", "Mod content is missing."), InvalidInput.MissingParameter},
            {new Tuple<string, string>("profile-does-not-exists", "profile username does not exist in table"), NotFound.NoProfile},
            {new Tuple<string, string>("invalid-mod-state", "Updates are disabled for this mod."), InvalidState.ModDisabled},
            {new Tuple<string, string>("bad-input", "mods: Must be set"), InvalidInput.MissingParameter},
            {new Tuple<string, string>("bad-input", "activationSetId: Must be a positive integer"), InvalidInput.InvalidFormat},

        };
    }
}
