/*
 * OpenPGP signature subpacket type codes as they appear inside signature packets; each number is
 * fixed by the format.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Enums
{
    public enum SignatureSubPacketType
    {
        SignatureCreationTime = 0x02,
        SignatureExpirationTime = 0x03,
        ExportableCertification = 0x04,
        TrustSignature = 0x05,
        RegularExpression = 0x06,
        Revocable = 0x07,
        KeyExpirationTime = 0x09,
        PreferredSymmetricAlgorithms = 0x0B,
        RevocationKey = 0x0C,
        /// <summary>
        /// The sequence jumps from 0x0C to 0x10, and it also skips 0x08, 0x0A and 0x11 to 0x13;
        /// casting a skipped code read from data yields an enum value with no name.
        /// </summary>
        Issuer = 0x10,
        NotationData = 0x14,
        PreferredHashAlgorithms = 0x15,
        PreferredCompressionAlgorithms = 0x16,
        KeyServerPreferences = 0x17,
        PreferredKeyServer = 0x18,
        PrimaryUserID = 0x19,
        PolicyURI = 0x1A,
        KeyFlags = 0x1B,
        SignerUserID = 0x1C,
        ReasonForRevocation = 0x1D,
        Features = 0x1E,
        SignatureTarget = 0x1F,
        EmbeddedSignature = 0x20
    }
}
