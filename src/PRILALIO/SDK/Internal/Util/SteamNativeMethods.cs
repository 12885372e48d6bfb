/*
 * Binds Steamworks flat API exports from the native steam_api64 library through P/Invoke with the
 * C calling convention. The bindings check that Steam is running, start and shut down the API, and
 * read the user's Steam ID. The pointer from SteamAPI_SteamUser_v021 is the instance that
 * ISteamUser_GetSteamID takes.
 */
using System;
using System.Runtime.InteropServices;

namespace PRILALIO.SDK.Internal.Util;

internal static class SteamNativeMethods
{
    private const string LibraryName = "steam_api64";

    /// <summary>
    /// The return is marshalled as I1 because the native bool is one byte, while default bool
    /// marshalling expects four.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SteamAPI_IsSteamRunning")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool SteamAPI_IsSteamRunning();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SteamAPI_Init")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool SteamAPI_Init();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SteamAPI_Shutdown")]
    public static extern void SteamAPI_Shutdown();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SteamAPI_SteamUser_v021")]
    public static extern IntPtr SteamAPI_SteamUser_v021();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SteamAPI_ISteamUser_GetSteamID")]
    public static extern ulong ISteamUser_GetSteamID(IntPtr instancePtr);
}
