/*
 * Pairs a token source with the registration type that bulk cancels use to pick which tokens to
 * cancel.
 */
namespace PRILALIO.SDK.Internal.Util
{
    using Enums;
    using System.Threading;

    class CancellationTokenRegistration
    {
        public CancellationTokenRegistrationType RegistrationType { get; set; }
        public CancellationTokenSource TokenSource { get; set; }
    }
}
