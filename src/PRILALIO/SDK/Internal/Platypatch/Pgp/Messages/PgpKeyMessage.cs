/*
 * Wraps the packets of a PGP key message and takes its key ID and issue time from the first
 * PublicKeyPacket among them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Messages
{
    [DebuggerDisplay("Type = {GetType().Name}, KeyId = {KeyId}")]
    public class PgpKeyMessage : IPgpMessage
    {
        public Packet[] Packets { get; }

        public string KeyId { get; private set; }

        public DateTime Issued { get; set; }

        public PgpKeyMessage(Packet[] packets)
        {
            Packets = packets;

            var publicKey = packets.OfType<PublicKeyPacket>().FirstOrDefault();
            // With no PublicKeyPacket present, publicKey is null and this line throws a
            // NullReferenceException.
            KeyId = publicKey.KeyId;
            Issued = publicKey.TimeCreated;
        }
    }
}
