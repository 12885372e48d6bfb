/*
 * Exposes a KeyRing and an Initialize call that takes the repository's PgpKeyMessage;
 * IMessageValidator takes such a KeyRing when it checks messages.
 */
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Platypatch
{
    using PRILALIO.SDK.Contracts.Attributes;

    [Preserve]
    internal interface IRepoPgpContext
    {
        KeyRing KeyRing { get; }

        void Initialize(PgpKeyMessage repoKey);
    }
}
