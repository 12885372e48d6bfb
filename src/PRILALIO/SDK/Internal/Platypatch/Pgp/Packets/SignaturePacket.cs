/*
 * Parses an OpenPGP signature packet body. For version 3 bodies only the version byte is read.
 * Version 4 bodies yield the signature type, the algorithms, the hashed and unhashed subpacket
 * areas, the two bytes stored as Fingerprint, and the RSA signature integers. ProcessSubpackets
 * walks each subpacket area byte by byte and keeps only creation-time, issuer and
 * embedded-signature subpackets; the issuer key ID comes from these. Any version other than 3 or 4
 * throws, and so does a non-RSA key algorithm.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Models;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    public class SignaturePacket : Packet
    {
        public SignaturePacket(TagType type, uint length, byte[] body) : base(type, length, body)
        {
        }

        public int Version { get; private set; }

        public SignatureType SignatureType { get; private set; }

        public PublicKeyEncryptionAlgorithm PublicKeyAlgorithm { get; private set; }

        public HashAlgorithm HashAlgorithm { get; private set; }

        public SignatureSubPacket[] HashedSubpacketDataSet { get; private set; }

        public SignatureSubPacket[] UnhashedSubpacketDataSet { get; private set; }

        public MultiPrecisionInteger[] Signature { get; private set; }

        public byte[] Fingerprint { get; private set; }

        public string IssuerKey { get; private set; }

        public uint HashedLength { get; set; }


        protected override void ParseInternal(BinaryReader reader)
        {
            Version = reader.ReadByte();
            if (Version != 3 && Version != 4)
                throw new Exception("Only version 3 or 4 is supported");

            // For version 3 every other property keeps its default, so IssuerKey stays null.
            if (Version == 3)
                return;

            SignatureType = (SignatureType) reader.ReadByte();
            PublicKeyAlgorithm = (PublicKeyEncryptionAlgorithm) reader.ReadByte();
            HashAlgorithm = (HashAlgorithm) reader.ReadByte();

            // Two-byte big-endian byte length of the hashed area. A zero length leaves
            // HashedSubpacketDataSet null, and the null-conditional lookups below allow for that.
            var hashedSubpacketDataSetLength = (reader.ReadByte() << 8) | reader.ReadByte();
            if (hashedSubpacketDataSetLength > 0)
                HashedSubpacketDataSet = this.ProcessSubpackets(reader, hashedSubpacketDataSetLength);


            // Recorded before the unhashed length is read, so it is the stream offset just past
            // the hashed subpackets, measured from the start of the reader's stream. That span
            // covers the version, type, algorithm, hash-algorithm and length bytes plus the hashed
            // area itself.
            HashedLength = (uint) reader.BaseStream.Position;


            var unhashedSubpacketDataSetLength = (reader.ReadByte() << 8) | reader.ReadByte();
            if (unhashedSubpacketDataSetLength > 0)
                UnhashedSubpacketDataSet = this.ProcessSubpackets(reader, unhashedSubpacketDataSetLength);

            Fingerprint = new[] { reader.ReadByte(), reader.ReadByte() };

            if (PublicKeyAlgorithm == PublicKeyEncryptionAlgorithm.RSAEncryptOrSign || PublicKeyAlgorithm == PublicKeyEncryptionAlgorithm.RSASignOnly)
            {
                var signatureValues = new List<MultiPrecisionInteger>();
                // Reads integers until the body is used up; PeekChar returns -1 at end of stream.
                while (reader.PeekChar() != -1)
                    signatureValues.Add(reader.ReadMultiPrecisionInteger());

                Signature = signatureValues.ToArray();
            }
            else
                throw new NotImplementedException("Only RSA is supported at this time");

            // An issuer in the hashed area takes precedence over one in the unhashed area; with
            // neither, IssuerKey is null.
            var issuerSubPacket = HashedSubpacketDataSet?.OfType<IssuerSubPacket>().FirstOrDefault() ?? UnhashedSubpacketDataSet?.OfType<IssuerSubPacket>().FirstOrDefault();
            IssuerKey = issuerSubPacket?.SignerkeyIdString;
        }

        /// <summary>
        /// count is the area's size in bytes, not a number of subpackets. index tracks the bytes
        /// consumed, and the loop ends once it reaches count.
        /// </summary>
        private SignatureSubPacket[] ProcessSubpackets(BinaryReader reader, int count)
        {
            var packets = new List<SignatureSubPacket>();
            var index = 0;
            while (index < count)
            {
                // Length that includes the type byte, so a length of 9 means a type byte and 8 body
                // bytes; first octets of 192 and above use the two- or five-octet forms.
                var length = reader.ReadByte();
                index++;
                int subpacketLength = length;
                if (length >= 192 && length < 255)
                {
                    // Two-octet length: a first byte of 200 and a second byte of 10 give ((200 -
                    // 192) << 8) + 10 + 192 = 2250.
                    subpacketLength = ((length - 192) << 8) + reader.ReadByte() + 192;
                    index++;
                }
                else if (length == 255)
                {
                    // A first byte of 255 introduces a four-byte big-endian length that follows
                    // it.
                    subpacketLength = (reader.ReadByte() << 24) | (reader.ReadByte() << 16) | (reader.ReadByte() << 8) | reader.ReadByte();
                    index += 4;
                }

                var type = (SignatureSubPacketType) reader.ReadByte();
                index++;

                // Adds the body size to the length and type bytes already counted, so index tracks
                // the bytes consumed.
                index += subpacketLength - 1;

                var body = reader.ReadBytes(subpacketLength - 1);

                // Subpackets of any other type are read and counted but not kept.
                switch (type)
                {
                    case SignatureSubPacketType.SignatureCreationTime:
                        packets.Add(new SignatureCreationTimeSubPacket(type, (uint)subpacketLength, body));
                        break;
                    case SignatureSubPacketType.Issuer:
                        packets.Add(new IssuerSubPacket(type, (uint)subpacketLength, body));
                        break;
                    case SignatureSubPacketType.EmbeddedSignature:
                        packets.Add(new EmbeddedSignatureSubPacket(type, (uint)subpacketLength, body));
                        break;
                }
            }

            return packets.ToArray();
        }
    }
}
