using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp
{
    /// <summary>
    /// Reads an ASCII-armoured OpenPGP block (RFC 4880 §6): the BEGIN line, optional header
    /// lines, a blank line, the base64 body and its CRC-24 checksum, the END line. A public key
    /// block gives a PgpKeyMessage and a signature block a PgpSignatureMessage.
    /// </summary>
    internal static class AsciiArmourParser
    {
        private const string BeginPrefix = "-----BEGIN PGP ";
        private const string EndPrefix = "-----END PGP ";

        public static IPgpMessage GetMessage(string armoured)
        {
            if (string.IsNullOrEmpty(armoured))
            {
                throw new ArgumentException("Empty armoured message");
            }

            string[] lines = armoured.Replace("\r", "").Split('\n');
            int index = 0;
            while (index < lines.Length && !lines[index].Trim().StartsWith(BeginPrefix, StringComparison.Ordinal))
            {
                index++;
            }

            if (index == lines.Length)
            {
                throw new FormatException("No armour header line");
            }

            string blockType = lines[index].Trim().Substring(BeginPrefix.Length).TrimEnd('-');
            index++;

            // Armour headers ("Version: ...") run until the first blank line.
            while (index < lines.Length && lines[index].Trim().Length > 0 && lines[index].Contains(":"))
            {
                index++;
            }

            var body = new StringBuilder();
            string checksum = null;
            for (; index < lines.Length; index++)
            {
                string line = lines[index].Trim();
                if (line.StartsWith(EndPrefix, StringComparison.Ordinal))
                {
                    break;
                }

                if (line.StartsWith("=", StringComparison.Ordinal) && line.Length == 5)
                {
                    checksum = line.Substring(1);
                    continue;
                }

                body.Append(line);
            }

            byte[] data = Convert.FromBase64String(body.ToString());
            if (checksum != null)
            {
                byte[] expected = Convert.FromBase64String(checksum);
                uint crc = Crc24(data);
                if (expected.Length != 3 || expected[0] != (byte)(crc >> 16) || expected[1] != (byte)(crc >> 8) || expected[2] != (byte)crc)
                {
                    throw new FormatException("Armour checksum mismatch");
                }
            }

            Packet[] packets = ReadPackets(data);
            if (blockType.StartsWith("SIGNATURE", StringComparison.Ordinal))
            {
                return new PgpSignatureMessage(packets);
            }

            if (blockType.StartsWith("PUBLIC KEY BLOCK", StringComparison.Ordinal))
            {
                return new PgpKeyMessage(packets);
            }

            throw new NotSupportedException("Unsupported armour block: " + blockType);
        }

        /// <summary>
        /// Splits binary OpenPGP data into packets, old and new header formats. Packet kinds the
        /// validator does not use (trust, user attributes...) are skipped.
        /// </summary>
        private static Packet[] ReadPackets(byte[] data)
        {
            var packets = new List<Packet>();
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    byte header = reader.ReadByte();
                    if ((header & 0x80) == 0)
                    {
                        throw new FormatException("Invalid packet header");
                    }

                    TagType tag;
                    long length;
                    if ((header & 0x40) != 0)
                    {
                        tag = (TagType)(header & 0x3F);
                        byte first = reader.ReadByte();
                        if (first < 192)
                        {
                            length = first;
                        }
                        else if (first < 224)
                        {
                            length = ((first - 192) << 8) + reader.ReadByte() + 192;
                        }
                        else if (first == 255)
                        {
                            length = ReadBigEndian(reader, 4);
                        }
                        else
                        {
                            throw new NotSupportedException("Partial body lengths are not supported");
                        }
                    }
                    else
                    {
                        tag = (TagType)((header >> 2) & 0x0F);
                        switch (header & 0x03)
                        {
                            case 0:
                                length = reader.ReadByte();
                                break;
                            case 1:
                                length = ReadBigEndian(reader, 2);
                                break;
                            case 2:
                                length = ReadBigEndian(reader, 4);
                                break;
                            default:
                                length = reader.BaseStream.Length - reader.BaseStream.Position;
                                break;
                        }
                    }

                    byte[] body = reader.ReadBytes((int)length);
                    if (body.Length != length)
                    {
                        throw new EndOfStreamException("Truncated packet");
                    }

                    switch (tag)
                    {
                        case TagType.Signature:
                        case TagType.PublicKey:
                        case TagType.PublicSubkey:
                        case TagType.UserID:
                            packets.Add(PacketFactory.Create(tag, (uint)length, body));
                            break;
                    }
                }
            }

            return packets.ToArray();
        }

        private static long ReadBigEndian(BinaryReader reader, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | reader.ReadByte();
            }

            return value;
        }

        private static uint Crc24(byte[] data)
        {
            uint crc = 0xB704CE;
            foreach (byte b in data)
            {
                crc ^= (uint)b << 16;
                for (int i = 0; i < 8; i++)
                {
                    crc <<= 1;
                    if ((crc & 0x1000000) != 0)
                    {
                        crc ^= 0x1864CFB;
                    }
                }
            }

            return crc & 0xFFFFFF;
        }
    }
}
