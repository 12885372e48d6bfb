/*
 * Reads the issuer's eight-byte big-endian key ID and also formats it as 16 uppercase, zero-padded
 * hex digits, the same form PublicKeyPacket uses for KeyId, so the two strings compare equal.
 */
using System;
using System.IO;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets {
    public class IssuerSubPacket : SignatureSubPacket {
        public UInt64 SignerKeyId { get; set; }

        public string SignerkeyIdString { get; set; }

        public IssuerSubPacket(SignatureSubPacketType type, uint length, byte[] body) : base(type, length, body) {
        }

        protected override void ParseInternal(BinaryReader reader) {
            SignerKeyId = reader.ReadUInt64BigEndian();
            SignerkeyIdString = SignerKeyId.ToString("X16");
        }
    }
}
