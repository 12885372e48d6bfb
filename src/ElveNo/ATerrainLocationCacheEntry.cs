/*
 * Holds a location together with a distance value as one cache entry.
 */
namespace ElveNo {
	public class ATerrainLocationCacheEntry {
		public ALocation Loc;
		public float Dist;
	}
}
