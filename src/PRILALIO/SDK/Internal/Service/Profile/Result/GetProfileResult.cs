/*
 * Extends the SDK's Result base with a display name and two flags; unlike the string-typed
 * isBanned and developer response fields, IsBanned and Developer are bool here.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Profile.Result
{
    /// <summary>
    /// Describes a GetProfileResult object.
    /// </summary>
    [Preserve]
    internal class GetProfileResult : global::PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public string DisplayName { get; set; }
        
        [Preserve]
        public bool IsBanned { get; set; }
        
        [Preserve]
        public bool Developer { get; set; }
    }
}
