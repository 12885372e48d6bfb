/*
 * OpenPGP public-key algorithm wire codes, which explains the jump from 3 to 16.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Enums
{
    public enum PublicKeyEncryptionAlgorithm
    {
        RSAEncryptOrSign = 1,
        RSAEncryptOnly = 2,
        RSASignOnly = 3,
        ElgamalEncryptOnly = 16,
        DSA = 17
    }
}
