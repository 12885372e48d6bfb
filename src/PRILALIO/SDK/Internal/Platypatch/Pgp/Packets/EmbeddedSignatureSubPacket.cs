/*
 * Parses an embedded signature subpacket by wrapping the rest of its body in a nested
 * SignaturePacket, tagged as a signature and sized to exactly those bytes.
 */
using System.IO;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets {
    internal class EmbeddedSignatureSubPacket : SignatureSubPacket {
        public SignaturePacket Signature { get; private set; }

        public EmbeddedSignatureSubPacket(SignatureSubPacketType type, uint length, byte[] body) : base(type, length, body) {
        }

        protected override void ParseInternal(BinaryReader reader) {
            // The subpacket body is a complete signature packet body without a packet header
            TagType type = TagType.Signature;

            // Takes everything from the reader's current position to the end of the stream.
            byte[] body = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));

            // The length is the remaining body
            uint length = (uint)body.Length;

            Signature = new SignaturePacket(type, length, body);
           
        }
    }
}
