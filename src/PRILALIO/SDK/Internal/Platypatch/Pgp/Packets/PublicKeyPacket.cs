/*
 * Parses a version 4 RSA public key or subkey packet into .NET RSA parameters and derives its
 * fingerprint and key ID. The fingerprint is SHA-1 over 0x99, the two-byte packet length and the
 * body, the same prefix MessageValidator hashes for certifications, and the key ID is the last
 * eight bytes of that hash. Keyring lookups and issuer matching compare against this KeyId string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Models;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets {
    public class PublicKeyPacket : Packet {
        public int Version { get; private set; }

        public DateTime TimeCreated { get; private set; }

        public PublicKeyEncryptionAlgorithm EncryptionAlgorithm { get; private set; }

        public RSAParameters RsaParameters { get; private set; }

        public bool IsSubKey { get; }

        public string KeyId { get; private set; }

        public string Fingerprint { get; private set; }

        public PublicKeyPacket(TagType type, uint length, byte[] body, bool isSubkey) : base(type, length, body) {
            // Assigned only after the base constructor has already run ParseInternal, so parsing
            // cannot read this flag.
            IsSubKey = isSubkey;
        }

        protected override void ParseInternal(BinaryReader reader) {
            // Read in the version
            Version = reader.ReadByte();

            // Any other version makes the constructor throw.
            if (Version != 4) {
                throw new NotImplementedException(string.Format("Version {0} is not supported", Version));
            }

            // read the time created
            TimeCreated = reader.ReadDateTime();

            // Read the encryption algorithm
            EncryptionAlgorithm = (PublicKeyEncryptionAlgorithm)reader.ReadByte();

            // Currently only support RSA
            if (EncryptionAlgorithm != PublicKeyEncryptionAlgorithm.RSASignOnly
                && EncryptionAlgorithm != PublicKeyEncryptionAlgorithm.RSAEncryptOnly
                && EncryptionAlgorithm != PublicKeyEncryptionAlgorithm.RSAEncryptOrSign) {
                throw new NotImplementedException("Only RSA is supported at this time");
            }

            // Parse in the modulus and exponent
            MultiPrecisionInteger modulus = reader.ReadMultiPrecisionInteger();
            // Only the modulus and exponent are read, so the parameters describe a public key.
            MultiPrecisionInteger pubExp = reader.ReadMultiPrecisionInteger();

            // Set the RSA Params
            RsaParameters = new RSAParameters() {
                Modulus = modulus.RawValue,
                Exponent = pubExp.RawValue
            };

            // Only the low 16 bits of Length are written; for example, 269 becomes 0x01, 0x0D.
            List<byte> signatureWrapper = new List<byte>() {
                0x99,       // 10011001
                (byte)((Length >> 8) & 0xFF),
                (byte)((Length) & 0xFF)
            };

            signatureWrapper.AddRange(Body);

            // Create the key fingerprint
            byte[] hash = SHA1.Create().ComputeHash(signatureWrapper.ToArray<byte>());

            // SHA-1 gives 20 bytes, so this keeps bytes 12 to 19. Both strings are uppercase hex
            // without separators, 40 and 16 characters long.
            var keyIdBytes = hash.Skip(hash.Length - 8).ToArray<byte>();

            Fingerprint = BitConverter.ToString(hash).Replace("-", "");

            KeyId = BitConverter.ToString(keyIdBytes).Replace("-", "");
        }
    }
}
