// Stand-in for the publisher backend's repository signing key: an RSA key made at start, written as an OpenPGP v4 key block and detached signatures (RFC 4880) in ASCII armour.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Backend
{
    /// <summary>
    /// Signs what the backend's repositories serve. The public key block holds the v4 RSA key
    /// packet, a user id and its positive self-certification; a signature is a v4 binary-document
    /// signature (RSA, SHA-256) with the creation time and the issuer key id in its hashed area.
    /// </summary>
    public sealed class RepositorySigner : IDisposable
    {
        private const byte TagSignature = 2;
        private const byte TagPublicKey = 6;
        private const byte TagUserId = 13;
        private const byte RsaEncryptOrSign = 1;
        private const byte Sha256 = 8;
        private const byte BinaryDocument = 0x00;
        private const byte PositiveCertification = 0x13;

        private readonly RSA _rsa;
        private readonly byte[] _keyBody;
        private readonly byte[] _keyId;
        private readonly uint _created;

        public RepositorySigner(string userId = "Repository signing key <repository@127.0.0.1>")
        {
            _rsa = RSA.Create(2048);
            RSAParameters parameters = _rsa.ExportParameters(false);
            _created = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var body = new List<byte> { 4 };
            AddUInt32(body, _created);
            body.Add(RsaEncryptOrSign);
            AddMpi(body, parameters.Modulus);
            AddMpi(body, parameters.Exponent);
            _keyBody = body.ToArray();
            byte[] fingerprint = SHA1.HashData(KeyHashPrefix());
            _keyId = new byte[8];
            Array.Copy(fingerprint, fingerprint.Length - 8, _keyId, 0, 8);
            KeyId = Convert.ToHexString(_keyId);

            byte[] user = Encoding.UTF8.GetBytes(userId);
            var certified = new List<byte>(KeyHashPrefix()) { 0xB4 };
            AddUInt32(certified, (uint)user.Length);
            certified.AddRange(user);
            var block = new List<byte>();
            block.AddRange(Packet(TagPublicKey, _keyBody));
            block.AddRange(Packet(TagUserId, user));
            block.AddRange(Packet(TagSignature, SignaturePacket(PositiveCertification, certified.ToArray())));
            PublicKeyArmoured = Armour("PUBLIC KEY BLOCK", block.ToArray());
        }

        /// <summary>
        /// The 16 hex digits of the key id (the last 8 bytes of the v4 fingerprint).
        /// </summary>
        public string KeyId { get; }

        public string PublicKeyArmoured { get; }

        /// <summary>
        /// The armoured detached signature of data.
        /// </summary>
        public string Sign(byte[] data)
        {
            return Armour("SIGNATURE", Packet(TagSignature, SignaturePacket(BinaryDocument, data)));
        }

        public void Dispose()
        {
            _rsa.Dispose();
        }

        private byte[] KeyHashPrefix()
        {
            var prefix = new List<byte> { 0x99, (byte)(_keyBody.Length >> 8), (byte)_keyBody.Length };
            prefix.AddRange(_keyBody);
            return prefix.ToArray();
        }

        private byte[] SignaturePacket(byte signatureType, byte[] signed)
        {
            uint time = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            while (true)
            {
                var hashed = new List<byte> { 5, 2 };
                AddUInt32(hashed, time);
                hashed.Add(9);
                hashed.Add(16);
                hashed.AddRange(_keyId);

                var head = new List<byte> { 4, signatureType, RsaEncryptOrSign, Sha256, (byte)(hashed.Count >> 8), (byte)hashed.Count };
                head.AddRange(hashed);
                var toHash = new List<byte>(signed);
                toHash.AddRange(head);
                toHash.Add(4);
                toHash.Add(0xFF);
                AddUInt32(toHash, (uint)head.Count);
                byte[] data = toHash.ToArray();
                byte[] signature = _rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                if (signature[0] == 0)
                {
                    // An MPI drops leading zero bytes; a full-length value reads back more simply.
                    time--;
                    continue;
                }

                byte[] hash = SHA256.HashData(data);
                var packet = new List<byte>(head) { 0, 0, hash[0], hash[1] };
                AddMpi(packet, signature);
                return packet.ToArray();
            }
        }

        private static byte[] Packet(byte tag, byte[] body)
        {
            var packet = new List<byte> { (byte)(0xC0 | tag) };
            int length = body.Length;
            if (length < 192)
            {
                packet.Add((byte)length);
            }
            else if (length < 8384)
            {
                packet.Add((byte)(((length - 192) >> 8) + 192));
                packet.Add((byte)(length - 192));
            }
            else
            {
                packet.Add(0xFF);
                AddUInt32(packet, (uint)length);
            }

            packet.AddRange(body);
            return packet.ToArray();
        }

        private static void AddUInt32(List<byte> bytes, uint value)
        {
            bytes.Add((byte)(value >> 24));
            bytes.Add((byte)(value >> 16));
            bytes.Add((byte)(value >> 8));
            bytes.Add((byte)value);
        }

        private static void AddMpi(List<byte> bytes, byte[] value)
        {
            int start = 0;
            while (start < value.Length - 1 && value[start] == 0)
            {
                start++;
            }

            int bits = (value.Length - start - 1) * 8;
            for (int top = value[start]; top > 0; top >>= 1)
            {
                bits++;
            }

            bytes.Add((byte)(bits >> 8));
            bytes.Add((byte)bits);
            for (int i = start; i < value.Length; i++)
            {
                bytes.Add(value[i]);
            }
        }

        private static string Armour(string blockType, byte[] data)
        {
            var text = new StringBuilder();
            text.Append("-----BEGIN PGP ").Append(blockType).Append("-----\n\n");
            string base64 = Convert.ToBase64String(data);
            for (int i = 0; i < base64.Length; i += 64)
            {
                text.Append(base64, i, Math.Min(64, base64.Length - i)).Append('\n');
            }

            uint crc = Crc24(data);
            text.Append('=').Append(Convert.ToBase64String(new[] { (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc })).Append('\n');
            text.Append("-----END PGP ").Append(blockType).Append("-----\n");
            return text.ToString();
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
