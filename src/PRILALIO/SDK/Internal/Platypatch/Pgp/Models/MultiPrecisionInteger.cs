/*
 * Reads a multiprecision integer: a two-byte big-endian bit count, then just enough bytes to hold
 * those bits.
 */
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Models
{
    public class MultiPrecisionInteger
    {
        public byte[] RawValue { get; set; }

        public MultiPrecisionInteger(BinaryReader reader)
        {
            var rawBits = (reader.ReadByte() << 8) | reader.ReadByte();
            // Rounds up to whole bytes: 2048 bits give 256 bytes, 2049 bits give 257.
            var rawBytes = (rawBits + 7) / 8;

            var integer = reader.ReadBytes(rawBytes);
            RawValue = integer;
        }
    }
}
