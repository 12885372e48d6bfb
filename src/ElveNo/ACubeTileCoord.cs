/*
 * Converts hex positions between offset tile coordinates (ATileCoord), axial (q, r) pairs and cube
 * (X, Y, Z) triples. Every conversion here derives one cube axis from the other two so that X + Y
 * + Z == 0. The offset-to-cube step sets Z from the row minus half the column (rounded up for odd
 * columns), and ConvertToTileCoord reverses it. Fractional axial positions go through
 * ConvertAxialToFloatCubeCoords and then FromRoundedCubeCoords to snap to the nearest whole hex.
 * The + and - operators work per component, so offsets can be added or taken away in cube space.
 */
using UnityEngine;

namespace ElveNo
{
	public struct ACubeTileCoord
	{
		/// <summary>
		/// Also known as 'q'
		/// </summary>
		public int X;

		public int Y;
		public int Z;

		public ACubeTileCoord(int pX, int pY, int pZ)
		{
			this.X = pX;
			this.Y = pY;
			this.Z = pZ;
		}

		public ACubeTileCoord(ATileCoord tc)
		{
			this.X = tc.X;

			// Example: tile (3, 5) gives (3 + 1) / 2 = 2, so Z = 3 and Y = -6; tile (2, 5) gives
			// (2 + 0) / 2 = 1, so Z = 4 and Y = -6. ConvertToTileCoord adds the same half-column
			// back, giving 3 + 2 = 5.
			this.Z = tc.Y - (tc.X + (tc.X & 1)) / 2;
			this.Y = -this.X - this.Z;
		}

		/// <summary>
		/// Converts between the tile based "offset coords" and the "axial coords"/"cube coords"
		/// </summary>
		public static ACubeTileCoord FromTileCoord(int tileCoordX, int tileCoordY)
		{
			int x = tileCoordX;
			int z = tileCoordY - (tileCoordX + (tileCoordX & 1)) / 2;
			int y = -x - z;
			return new ACubeTileCoord(x, y, z);
		}

		public static ACubeTileCoord operator +(ACubeTileCoord c1, ACubeTileCoord c2)
		{
            return new ACubeTileCoord
            {
                X = c1.X + c2.X,
                Y = c1.Y + c2.Y,
                Z = c1.Z + c2.Z
            };
		}

        public static ACubeTileCoord operator -(ACubeTileCoord c1, ACubeTileCoord c2)
        {
            return new ACubeTileCoord
            {
                X = c1.X - c2.X,
                Y = c1.Y - c2.Y,
                Z = c1.Z - c2.Z
            };
        }

        public ATileCoord ConvertToTileCoord()
		{
			// Both results are narrowed to short because ATileCoord is filled from short values
			// here, so cube values outside the short range do not fit.
			short nx = (short)this.X;
			short ny = (short)(this.Z + (this.X + (this.X & 1)) / 2);
			return new ATileCoord 
				{ X = nx, Y = ny };
		}

		public void ToAxial(out int q, out int r)
		{
			q = this.X;
			r = this.Z;
		}

		/// <summary>
		/// Returns true as soon as any single axis difference reaches dist. For cube coordinates
		/// whose components sum to zero, the largest axis difference is the hex distance, so this
		/// tests whether the hex distance from the float centre is at least dist.
		/// </summary>
		public bool IsDistantFromCenter(float dist, float rcx, float rcy, float rcz)
		{
			if(Mathf.Abs(rcx - this.X) >= dist)
			{
				return true;
			}

			if(Mathf.Abs(rcy - this.Y) >= dist)
			{
				return true;
			}

			if(Mathf.Abs(rcz - this.Z) >= dist)
			{
				return true;
			}
			return false;
		}

		public static ACubeTileCoord FromAxial(int q, int r)
		{
			// Y is derived so the result keeps X + Y + Z == 0.
			return new ACubeTileCoord { X = q, Y = -q - r, Z = r };
		}

		public static ACubeTileCoord FromAxialRounded(float q, float r)
		{
			float rcx;
			float rcy;
			float rcz;
			ConvertAxialToFloatCubeCoords(q, r, out rcx, out rcy, out rcz);
			return FromRoundedCubeCoords(rcx, rcy, rcz);
		}

		/// <summary>
		/// Round a hex tile coordinate to the nearest int
		/// </summary>
		public static ACubeTileCoord FromRoundedCubeCoords(float px, float py, float pz)
		{
			int rx = Mathf.RoundToInt(px);
			int ry = Mathf.RoundToInt(py);
			int rz = Mathf.RoundToInt(pz);

			// eps pushes the y and z differences in opposite directions, so a point lying exactly
			// between hexes does not give equal differences and the axis choice below is
			// consistent.
			float eps = 0.001f;

			float x_diff = Mathf.Abs(rx - px);
			float y_diff = Mathf.Abs(ry - py - eps);
			float z_diff = Mathf.Abs(rz - pz + eps);

			// The axis that rounding moved the most is rebuilt from the other two, which restores
			// a zero sum. Example: (0.4, 0.3, -0.7) rounds to (0, 0, -1). The diffs are 0.4, 0.301
			// and 0.299, so X is recomputed as 1, giving (1, 0, -1).
			if (x_diff > y_diff && x_diff > z_diff)
			{
				rx = -ry - rz;
			}
			else if (y_diff > z_diff)
			{
				ry = -rx - rz;
			}
			else
			{
				rz = -rx - ry;
			}
			return new ACubeTileCoord(rx, ry, rz);
		}

	    public static void ConvertAxialToFloatCubeCoords(float q, float r, out float rcx, out float rcy, out float rcz)
	    {
		    rcx = q;
		    rcy = -q - r;
		    rcz = r;
	    }
	}
}
