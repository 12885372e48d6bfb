/*
 * OpenPGP hash algorithm identifiers; the explicit numbers are wire codes and must keep their
 * exact values.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Enums
{
    public enum HashAlgorithm
    {
        MD5 = 1,
        SHA1 = 2,
        RIPEMD160 = 3,
        Reserved_1 = 4,
        Reserved_2 = 5,
        Reserved_3 = 6,
        Reserved_4 = 7,
        SHA256 = 8,
        SHA384 = 9,
        SHA512 = 10,
        SHA224 = 11
    }
}
