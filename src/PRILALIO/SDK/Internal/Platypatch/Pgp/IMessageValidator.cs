/*
 * Validates PGP messages against a key ring: either a signature message over supplied data bytes,
 * or a key message by itself.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp
{
    [Preserve]
    public interface IMessageValidator
    {
        bool IsValid(PgpSignatureMessage message, byte[] data, KeyRing keyRing);
        bool IsValid(PgpKeyMessage message, KeyRing keyRing);
    }
}
