/*
 * Common shape of a parsed PGP message, which is its packet array.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Messages
{
    public interface IPgpMessage
    {
        Packet[] Packets { get; }
    }
}
