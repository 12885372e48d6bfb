/*
 * Decides whether fetching third-party credentials failed and, if so, builds an error body for it.
 * Match returns false with a null message only when the provider and config are correct, the
 * request succeeded, no exception occurred and no user action is needed. Otherwise it picks a
 * provider-specific subcategory and a message, passes both to GenerateErrorBody and returns true.
 */
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Network.Util;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class ThirdPartyErrorMatcher
    {
        internal static bool Match(Provider provider, out string outErrorMessage, bool isProviderCorrect = true,
            bool isConfigCorrect = true, bool isUserActionRequired = false, bool isRequestSuccessful = true,
            string requestErrorMessage = null, Exception otherException = null)
        {
            bool matched = isProviderCorrect && isRequestSuccessful && otherException == null &&
                           isConfigCorrect && !isUserActionRequired;

            if (matched)
            {
                outErrorMessage = null;
                return false;
            }

            Enum subCategoryError = GetThirdPartyErrorSubCategory(provider, isConfigCorrect, isUserActionRequired);
            string errorMessage = GetThirdPartyErrorMessage(provider, requestErrorMessage, otherException);

            outErrorMessage = ErrorExtensionMethods.GenerateErrorBody(subCategoryError, errorMessage);
            return true;
        }

        private static Enum GetThirdPartyErrorSubCategory(Provider provider, bool isConfigCorrect, bool isUserActionRequired)
        {
            switch (provider)
            {
                case Provider.PSN:
                    return Errors.Psn.TokenFetchError;
                case Provider.XboxLive:
                    return Errors.Xbox.TokenFetchError;
                case Provider.Google:
                    // For Google the checks run in order. A bad config gives ClientIdRequired even
                    // if user action is also needed, then user action gives UserSigninRequired,
                    // and otherwise TokenFetchError. Providers other than PSN, Xbox and Google get
                    // ThirdPartyException.
                    if (!isConfigCorrect)
                        return Errors.GoogleAndroid.ClientIdRequired;
                    if (isUserActionRequired)
                        return Errors.GoogleAndroid.UserSigninRequired;
                    return Errors.GoogleAndroid.TokenFetchError;
                default:
                    return Errors.InternalError.ThirdPartyException;
            }
        }

        private static string GetThirdPartyErrorMessage(Provider provider, string requestErrorMessage,
            Exception otherException)
        {
            string providerName = ProviderExtensions.GetProvider(provider);

            // Both details are appended when present. For example, Google with request message
            // "timeout" and exception message "x" gives "Cannot automatically retrieve Google
            // credentials: timeout: x".
            string errorMessage = "Cannot automatically retrieve " + providerName + " credentials";
            if (!string.IsNullOrEmpty(requestErrorMessage))
            {
                errorMessage += ": " + requestErrorMessage;
            }

            if (otherException != null)
            {
                errorMessage += ": " + otherException.Message;
            }

            return errorMessage;
        }
    }
}
