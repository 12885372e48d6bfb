/*
 * Reads the creation-time subpacket body as a timestamp, using the same ReadDateTime helper that
 * PublicKeyPacket uses for key creation time.
 */
using System;
using System.IO;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets {
    internal class SignatureCreationTimeSubPacket : SignatureSubPacket {
        public DateTime SigningTime { get; set; }

        public SignatureCreationTimeSubPacket(SignatureSubPacketType type, uint length, byte[] body) : base(type, length, body) {
        }

        protected override void ParseInternal(BinaryReader reader) {
            SigningTime = reader.ReadDateTime();
        }
    }
}
