/*
 * OpenPGP signature type codes, which identify what a signature covers: documents, certifications
 * of a user ID and key, key bindings, and revocations.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Enums
{
    public enum SignatureType
    {
        SignatureOfBinaryDocument = 0x00,
        SignatureOfCanonicalTextDocument = 0x01,
        StandaloneSignature = 0x02,
        /// <summary>
        /// Certification codes 0x10 to 0x13 differ only in how thoroughly the signer claims to have
        /// checked the user ID's binding to the key.
        /// </summary>
        GenericCertificationOfUserIdAndPublicKeyPacket = 0x10,
        PersonaCertificationOfUserIdAndPublicKeyPacket = 0x11,
        CasualCertificationOfUserIdAndPublicKeyPacket = 0x12,
        PositiveCertificationOfUserIdAndPublicKeyPacket = 0x13,
        SubkeyBindingSignature = 0x18,
        PrimaryKeyBindingSignature = 0x19,
        SignatureDirectlyOnKey = 0x1F,
        KeyRevocationSignature = 0x20,
        SubkeyRevocationSignature = 0x28,
        CertificationRevocationSignature = 0x30,
        ThirdPartConfirmationSignature = 0x50
    }
}
