/*
 * Describes the river on one location edge and packs it into a single integer and back.
 */
namespace ElveNo {
	[System.Serializable]
	public class ALocationEdgeInfo {
		public int RiverVariant;
		public bool HasRiver;
		public bool RiverWinding; //clockwise flow

		public ALocationEdgeInfo() {
		}

		public ALocationEdgeInfo( bool hasRiver, bool isClockwiseFlow, int variant ) {
			HasRiver = hasRiver;
			RiverWinding = isClockwiseFlow;
			RiverVariant = variant;
		}

		/// <summary>
		/// Bits 0–7 hold the variant, bit 8 the river flag and bit 9 the winding. For example,
		/// variant 3 with river and winding packs to 3|256|512 = 771.
		/// </summary>
		public int GetStateValue() {
			int o = ( RiverVariant & 255 );
			if ( HasRiver ) {
				o |= 256;
			}
			if ( RiverWinding ) {
				o |= 512;
			}

			return o;
		}
		public static ALocationEdgeInfo FromStateValue( int stateVal ) {
			var o = new ALocationEdgeInfo();
			o.RiverVariant = ( stateVal & 255 );
			if ( ( stateVal & 256 ) != 0 ) {
				o.HasRiver = true;
			}
			if ( ( stateVal & 512 ) != 0 ) {
				o.RiverWinding = true;
			}
			return o;
		}
	}
}
