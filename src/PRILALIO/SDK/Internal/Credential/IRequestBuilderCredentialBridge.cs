/*
 * Applies an ICredential to a RequestBuilder, either as its auth header or as its body, and each
 * call returns a RequestBuilder.
 */
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Credential
{
    internal interface IRequestBuilderCredentialBridge
    {
        RequestBuilder SetAuthHeader(RequestBuilder builder, ICredential credential);
        RequestBuilder SetBody(RequestBuilder builder, ICredential credential);
    }
}
