/*
 * Wraps the packets of a PGP signature message and sets SignedBy from the first SignaturePacket's
 * IssuerKey. With no such packet, or no issuer in it, SignedBy stays null.
 */
using System.Diagnostics;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using System.Linq;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Messages
{
    [DebuggerDisplay("Type = {GetType().Name}, SignedBy = {SignedBy}")]
    public class PgpSignatureMessage : IPgpMessage
    {
        public Packet[] Packets { get; }

        public string SignedBy { get; private set; }

        public PgpSignatureMessage(Packet[] packets)
        {
            this.Packets = packets;

            var signaturePacket = packets.OfType<SignaturePacket>().FirstOrDefault();
            this.SignedBy = signaturePacket?.IssuerKey;
        }
    }
}
