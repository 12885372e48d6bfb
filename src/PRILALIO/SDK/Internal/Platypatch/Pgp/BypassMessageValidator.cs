/*
 * Implements the validator interface by accepting every signature and every key without reading
 * the message, data or keyring.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp {
    public class BypassMessageValidator : IMessageValidator {
        public bool IsValid(PgpSignatureMessage message, byte[] data, KeyRing keyRing) {
            return true;
        }

        public bool IsValid(PgpKeyMessage message, KeyRing keyRing) {
            return true;
        }
    }
}
