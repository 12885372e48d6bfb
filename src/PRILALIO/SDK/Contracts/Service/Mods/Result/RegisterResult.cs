/*
 * Returns a string Guid and a Path for a registered entry, both null until set.
 */
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class RegisterResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public string Guid { get; set; }

        [Preserve]
        public string Path { get; set; }
    }
}
