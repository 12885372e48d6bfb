// Stand-in for the Steam wrapper library's result enums (Result, RoomEnter, P2PSend).
namespace Steamworks
{
    public enum Result
    {
        OK = 1
    }

    public enum RoomEnter
    {
        Success = 1,
        Error = 5
    }

    public enum P2PSend
    {
        Reliable = 2
    }
}
