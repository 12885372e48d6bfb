// Stand-in for UnityEngine's RuntimePlatform enum (values as in Unity 2019.4-2021).
namespace UnityEngine
{
    /// <summary>
    /// Unity's RuntimePlatform has more members than this stub, such as WebGLPlayer.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
        Stadia = 34,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38,
    }
}
