using System.IO;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets {
    internal class EmbeddedSignatureSubPacket : SignatureSubPacket {
        public SignaturePacket Signature { get; private set; }

        public EmbeddedSignatureSubPacket(SignatureSubPacketType type, uint length, byte[] body) : base(type, length, body) {
        }

        protected override void ParseInternal(BinaryReader reader) {
            // Read in the packet tag
            TagType type = (TagType)reader.ReadByte();

            // Read int he length
            byte length = reader.ReadByte();

            byte[] body = reader.ReadBytes(length);

            Signature = new SignaturePacket(type, length, body);
           
        }
    }
}
