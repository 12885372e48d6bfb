/*
 * Base for packets: the constructor stores the tag, length and body, then parses the body through
 * the derived ParseInternal.
 */
using System.IO;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets {
    public abstract class Packet {
        protected abstract void ParseInternal(BinaryReader reader);
        public TagType Tag { get; }
        public uint Length { get; }

        public byte[] Body { get; }

        /// <summary>
        /// Because parsing runs here, fields set in a derived constructor body are still unassigned
        /// while ParseInternal runs.
        /// </summary>
        public Packet(TagType type, uint length, byte[] body) {
            Tag = type;
            Length = length;
            Body = body;

            using (MemoryStream stream = new MemoryStream(Body)) {
                using (BinaryReader reader = new BinaryReader(stream)) {
                    ParseInternal(reader);
                }
            }
        }
    }
}
