/*
 * Packet holding a user ID string decoded as UTF-8.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Enums;
using System.IO;
using System.Text;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Packets
{
    internal class UserIdPacket : Packet
    {
        public string UserIdString { get; set; }

        public UserIdPacket(TagType type, uint length, byte[] body) : base(type, length, body)
        {
        }

        protected override void ParseInternal(BinaryReader reader)
        {
            // ReadBytes returns fewer bytes when the stream ends first, so a short body gives a
            // shorter string rather than an error.
            var userId = reader.ReadBytes((int) Length);
            UserIdString = Encoding.UTF8.GetString(userId);
        }
    }
}
