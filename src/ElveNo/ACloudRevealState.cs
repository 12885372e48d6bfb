/*
 * Computes cloud coverage for a location from whether it has been revealed and whether it is
 * currently visible. Center values copy the full and partial values unless given explicitly.
 */
namespace ElveNo {
	public class ACloudRevealState {
		public float FullCoverage;
		public float PartialCoverage;
		public float SkirtCoverage;

		public float CenterFullCoverage;
		public float CenterPartialCoverage;

		public ACloudRevealState( bool isRev, bool isVis ) {
			FullCoverage = GetCloudCoverage( true, isRev, isVis );
			PartialCoverage = GetCloudCoverage( false, isRev, isVis );
			SkirtCoverage = GetCloudCoverage( false, isRev, isVis );

			CenterFullCoverage = FullCoverage;
			CenterPartialCoverage = PartialCoverage;
		}
		public ACloudRevealState( bool isRev, bool isVis, float centerFull, float centerPartial ) : this( isRev, isVis ) {
			CenterFullCoverage = centerFull;
			CenterPartialCoverage = centerPartial;
		}

		/// <summary>
		/// Unrevealed and unseen gives 1 for both values. Revealed but unseen gives 0 for the full
		/// value and 1 for the partial value. Any visible state gives 0.
		/// </summary>
		public static float GetCloudCoverage( bool isForFullVal, bool isRevealed, bool isVisible ) {
			// entirely unknown
			if ( !isRevealed && !isVisible ) {
				return 1f;
			}
			// known but not currently seen
			else if ( isRevealed && !isVisible ) {
				if ( isForFullVal ) {
					return 0f;
				}
				return 1f;
			}

			return 0f;
		}
	}
}
