/*
 * Parses a string into enum T, ignoring case by default, and returns default(T) when parsing
 * fails.
 */
using System;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class Enum<T> where T : struct, IConvertible
    {
        internal static T ParseOrDefault(string value, bool ignoreCase = true)
        {
            return Enum.TryParse(value, ignoreCase, out T result) ? result : default;
        }
    }
}
