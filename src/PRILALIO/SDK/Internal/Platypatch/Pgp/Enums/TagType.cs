/*
 * OpenPGP packet tag numbers, which identify the kind of each packet in a message.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Enums
{
    public enum TagType
    {
        Reserved = 0x00,
        PublicKeyEncryptedSessionKey = 0x01,
        Signature = 0x02,
        SymmetricKeyEncryptedSessionKey = 0x03,
        OnePassSignature = 0x04,
        SecretKey = 0x05,
        PublicKey = 0x06,
        SecretSubkey = 0x07,
        CompressedData = 0x08,
        SymmetricallyEncryptedData = 0x09,
        MarkerPacket = 0x0A,
        LiteralData = 0x0B,
        Trust = 0x0C,
        UserID = 0x0D,
        PublicSubkey = 0x0E,
        /// <summary>
        /// Values jump from 0x0E to 0x11, so tags 0x0F and 0x10 have no named member here.
        /// </summary>
        UserAttribute = 0x11,
        SymEncryptedIntegrityProtectedData = 0x12,
        ModificationDetectionCode = 0x13
    }
}
