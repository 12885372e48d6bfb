/*
 * Connects parsed packets to System.Security.Cryptography by building an RSA instance from a key
 * packet and mapping the packet's hash enum to a HashAlgorithmName.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Utils {
    internal static class NetCryptograhpyExtensions {
        public static RSA GetRSA(this PublicKeyPacket packet) {
            // Each call returns a new instance that holds only the public modulus and exponent, so
            // it can verify but cannot sign.
            RSA rsa = RSA.Create();

            rsa.ImportParameters(packet.RsaParameters);

            return rsa;
        }

        public static HashAlgorithmName GetHashAlgorithmName(this Enums.HashAlgorithm algorithm) {
            switch (algorithm) {
                case Enums.HashAlgorithm.SHA256:
                    return HashAlgorithmName.SHA256;
                case Enums.HashAlgorithm.SHA1:
                    return HashAlgorithmName.SHA1;
                case Enums.HashAlgorithm.MD5:
                    return HashAlgorithmName.MD5;
                case Enums.HashAlgorithm.SHA512:
                    return HashAlgorithmName.SHA512;
                // Any other hash value throws NotImplementedException, which propagates out of
                // both validation methods.
                default:
                    throw new NotImplementedException(string.Format("Hash algorithm {0} not supported", algorithm));

            }
        }
    }
}
