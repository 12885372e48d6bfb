/*
 * Base for signature subpackets. The constructor stores type, length and body, then opens a reader
 * over a MemoryStream on the body and calls ParseInternal. Because this runs inside the base
 * constructor, a subclass's constructor body runs only after its ParseInternal has finished.
 */
using System.IO;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    public abstract class SignatureSubPacket
    {
        public SignatureSubPacketType Type { get; }

        public uint Length { get; }

        public byte[] Body { get; }

        public SignatureSubPacket(SignatureSubPacketType type, uint length, byte[] body)
        {
            this.Type = type;
            this.Length = length;
            this.Body = body;

            using (var stream = new MemoryStream(this.Body))
            using (var reader = new BinaryReader(stream))
            {
                this.ParseInternal(reader);
            }
        }

        protected abstract void ParseInternal(BinaryReader reader);
    }
}
