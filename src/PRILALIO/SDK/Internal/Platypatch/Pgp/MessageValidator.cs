/*
 * Verifies RSA signatures in two cases: a detached signature over binary data, and a certification
 * on a key message made by another key already in the keyring. Both paths rebuild the byte
 * sequence the signer hashed, append the version 4 trailer, fetch the signer's public key packet
 * from the keyring and call VerifyData with PKCS#1 padding. Unsupported types and versions, and
 * signers missing from the keyring, throw instead of returning false, so false means only that the
 * signature did not verify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Utils;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp {
    [Preserve]
    public class MessageValidator : IMessageValidator {
        public bool IsValid(PgpSignatureMessage message, byte[] data, KeyRing keyRing) {
            // Only the first signature packet is used; if there is none, the type check below
            // throws with an empty type in its message.
            SignaturePacket signature = message.Packets.OfType<SignaturePacket>().FirstOrDefault();

            if (signature == null || signature.SignatureType != Enums.SignatureType.SignatureOfBinaryDocument) {
                throw new Exception(string.Format("Unsupported signature type {0}", signature?.SignatureType));
            }

            // Get the rsa key that signed this message
            RSA rsa = FindInKeyring(message.SignedBy, keyRing).Packets.OfType<PublicKeyPacket>()
                .First(p => p.KeyId == message.SignedBy).GetRSA();

            // Build a list of all of the signed data bytes
            List<byte> signedData = data.ToList();
            // Only version 4 signatures get the trailer; any other version is verified over the
            // raw data alone.
            if (signature.Version == 4) {
                AddV4Trailer(signature, signedData);
            }

            // Verify the signature of the data
            return rsa.VerifyData(signedData.ToArray(), signature.Signature[0].RawValue, 
                signature.HashAlgorithm.GetHashAlgorithmName(), RSASignaturePadding.Pkcs1);


        }

        /// <summary>
        /// Skips self-signatures by taking the first signature whose issuer differs from the key's
        /// own ID, then checks it with the issuer's key from the keyring.
        /// </summary>
        public bool IsValid(PgpKeyMessage message, KeyRing keyRing) {

            string selfKeyid = message.KeyId;
            SignaturePacket parentSignature = message.Packets.OfType<SignaturePacket>()
                .FirstOrDefault(p => p.IssuerKey != selfKeyid);

            if (parentSignature == null) {
                throw new Exception(string.Format("The key with id {0} does not have a signature, unable to validate the signature since it is not signed.", selfKeyid));
            }


            PgpKeyMessage signingKey = FindInKeyring(parentSignature.IssuerKey, keyRing);

            // Check the validity of the signature
            switch (parentSignature.SignatureType) {
                case Enums.SignatureType.PositiveCertificationOfUserIdAndPublicKeyPacket:
                case Enums.SignatureType.PersonaCertificationOfUserIdAndPublicKeyPacket:
                case Enums.SignatureType.GenericCertificationOfUserIdAndPublicKeyPacket:
                    // Build the data to be validated
                    PublicKeyPacket publicKey = message.Packets.OfType<PublicKeyPacket>().First<PublicKeyPacket>();
                    // Uses the first public key and the first user ID packet; a message lacking
                    // either makes First throw InvalidOperationException.
                    UserIdPacket userIdPacket = message.Packets.OfType<UserIdPacket>().First<UserIdPacket>();
                    // The key length goes in as two big-endian bytes, so a length of 269 (0x010D)
                    // yields 0x01, 0x0D after the 0x99.
                    List<byte> signatureData = new List<byte>() {
                        0x99,       // 10011001
                        (byte)((publicKey.Length >> 8) & 0xFF),
                        (byte)((publicKey.Length) & 0xFF)
                    };

                    // append the publickey data
                    signatureData.AddRange(publicKey.Body);

                    // If the signature is v4, we need to add on the 0xB4, UserId length bytes, userid string bytes and v4 trailer
                    if (parentSignature.Version == 4) {
                        signatureData.Add(0xB4);
                        // The user ID length is written as four big-endian bytes, so a 20-byte ID
                        // adds 0x00, 0x00, 0x00, 0x14.
                        signatureData.Add((byte)((userIdPacket.Length >> 24) & 0xFF));
                        signatureData.Add((byte)((userIdPacket.Length >> 16) & 0xFF));
                        signatureData.Add((byte)((userIdPacket.Length >> 8) & 0xFF));
                        signatureData.Add((byte)((userIdPacket.Length) & 0xFF));
                        signatureData.AddRange(userIdPacket.Body);

                        AddV4Trailer(parentSignature, signatureData);
                    } else {
                        throw new NotImplementedException("Version 3 signatures not supported....yet");
                    }

                    // Matches any public key packet in the signing message, primary or subkey,
                    // whose ID equals the issuer.
                    return signingKey.Packets.OfType<PublicKeyPacket>().First(p => p.KeyId == parentSignature.IssuerKey).GetRSA().VerifyData(signatureData.ToArray(), parentSignature.Signature[0].RawValue,
                        parentSignature.HashAlgorithm.GetHashAlgorithmName(), RSASignaturePadding.Pkcs1);
            }

            throw new NotImplementedException(string.Format("Unsupported signature type {0}", parentSignature.SignatureType));
        }

        /// <summary>
        /// Appends the first HashedLength bytes of the signature body, then 0x04, 0xFF and
        /// HashedLength as four big-endian bytes. With HashedLength 28 the tail is 0x04, 0xFF,
        /// 0x00, 0x00, 0x00, 0x1C.
        /// </summary>
        private void AddV4Trailer(SignaturePacket signature, List<byte> hashedData) {
            hashedData.AddRange(signature.Body.Take((int)signature.HashedLength));
            hashedData.Add(0x04);
            hashedData.Add(0xFF);
            hashedData.Add((byte)((signature.HashedLength >> 24) & 0xFF));
            hashedData.Add((byte)((signature.HashedLength >> 16) & 0xFF));
            hashedData.Add((byte)((signature.HashedLength >> 8) & 0xFF));
            hashedData.Add((byte)((signature.HashedLength) & 0xFF));
        }

        /// <summary>
        /// Throws when the keyring has no entry for the ID, so callers never receive null.
        /// </summary>
        private PgpKeyMessage FindInKeyring(string keyId, KeyRing keyRing) {
            PgpKeyMessage signingKey = keyRing[keyId];
            if (signingKey == null) {
                throw new Exception(string.Format("Message was signed with key {0} that is not in keyring, can't validate", keyId));
            }

            return signingKey;
        }
    }
}
