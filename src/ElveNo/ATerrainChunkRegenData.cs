/*
 * Tracks one chunk's terrain regeneration state: whether heights and alphas are set and when it
 * was last regenerated.
 */
namespace ElveNo {

	[System.Serializable]
	public class ATerrainChunkRegenData {
		public int ChunkIndex = -1;
		
		public float LastRegenTime;

		public bool AreHeightsSet;
		public bool AreAlphasSet;

		protected ATerrainChunkRegenData() {
		}

		public ATerrainChunkRegenData( int chunkIndex ) {
			ChunkIndex = chunkIndex;
		}

		public void ResetSculptState() {
			LastRegenTime = 0f;
			AreHeightsSet = false;
			AreAlphasSet = false;
		}

		/// <summary>
		/// A time of zero counts as unset, matching what the reset writes.
		/// </summary>
		public bool IsLastRegenTimeSet() {
			if ( LastRegenTime != 0f ) {
				return true;
			}
			return false;
		}

		public void SetLastRegenTime() {
			LastRegenTime = UnityEngine.Time.fixedTime;
		}
	}
}
