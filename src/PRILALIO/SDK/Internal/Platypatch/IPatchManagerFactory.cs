/*
 * Creates a patch manager for the patch zip found at the given path.
 */
namespace PRILALIO.SDK.Internal.Platypatch
{
    using PRILALIO.SDK.Contracts.Attributes;

    [Preserve]
    internal interface IPatchManagerFactory
    {
        IPatchManager Create(string patchZipPath);
    }
}
