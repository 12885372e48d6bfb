/*
 * Plain data holder of two public string fields, username and namespace, each marked Preserve.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Profile.Request
{
    [Preserve]
    public class CreateSocialDisplayNameRequest
    {
        [Preserve]
        public string username;
    
        /// <summary>
        /// The @ prefix lets the C# keyword namespace be used as the field name.
        /// </summary>
        [Preserve]
        public string @namespace;
    }
}
