// Stand-in for the Steam wrapper library's SteamId (a 64-bit Steam account or lobby id).
namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public bool IsValid => Value != 0;

        public static implicit operator SteamId(ulong value)
        {
            return new SteamId { Value = value };
        }

        public static implicit operator ulong(SteamId id)
        {
            return id.Value;
        }

        public static bool operator ==(SteamId a, SteamId b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(SteamId a, SteamId b)
        {
            return a.Value != b.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is SteamId other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
