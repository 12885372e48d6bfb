/*
 * Maps a packet tag to the matching packet class, which parses its body on construction; public
 * keys and subkeys share one class and differ only in the subkey flag.
 */
using System;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets {
    internal class PacketFactory {
        public static Packet Create(TagType type, uint length, byte[] body) {
            switch (type) {
                case TagType.Signature:
                    return new SignaturePacket(type, length, body);
                case TagType.PublicKey:
                    return new PublicKeyPacket(type, length, body, false);
                case TagType.PublicSubkey:
                    return new PublicKeyPacket(type, length, body, true);
                case TagType.UserID:
                    return new UserIdPacket(type, length, body);
            }

            // Any other tag throws NotImplementedException rather than being skipped.
            throw new NotImplementedException(string.Format("Unsupported packet type {0}", type));
        }
    }
}
