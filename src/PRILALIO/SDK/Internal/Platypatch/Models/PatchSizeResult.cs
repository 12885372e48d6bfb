/*
 * Result subtype that carries one 64-bit patch size.
 */
using PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class PatchSizeResult : Result
    {
        public long PatchSize { get; set; }
    }
}
