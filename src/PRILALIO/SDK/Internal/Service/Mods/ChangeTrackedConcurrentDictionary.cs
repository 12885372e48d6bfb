using System.Collections.Concurrent;

namespace PRILALIO.SDK.Internal.Service.Mods;

/// <summary>
/// The mods cache's thread-safe store of playsets or mods by key.
/// </summary>
public class ChangeTrackedConcurrentDictionary<T> : ConcurrentDictionary<string, T>
{
}
