using System;

namespace ElveNo
{
	/// <summary>
	/// Offset coordinate of a map tile (column X, row Y). A value type: used as a dictionary key,
	/// inside job-system structs and in the save (two shorts). GetHashCode packs both shorts into
	/// one int, which FromHash unpacks again.
	/// </summary>
	[Serializable]
	public struct ATileCoord : IEquatable<ATileCoord>
	{
		public short X;
		public short Y;

		public static readonly ATileCoord Invalid = new ATileCoord(-1, -1);

		public ATileCoord(int x, int y)
		{
			X = (short)x;
			Y = (short)y;
		}

		public ATileCoord(short x, short y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Parses the text that ToString writes ("X,Y", parentheses allowed); invalid text gives Invalid.
		/// </summary>
		public ATileCoord(string coordText)
		{
			X = -1;
			Y = -1;
			if (string.IsNullOrEmpty(coordText))
			{
				return;
			}
			string[] parts = coordText.Trim().Trim('(', ')').Split(',');
			short px;
			short py;
			if (parts.Length == 2 && short.TryParse(parts[0].Trim(), out px) && short.TryParse(parts[1].Trim(), out py))
			{
				X = px;
				Y = py;
			}
		}

		public static ATileCoord MakeInvalid()
		{
			return Invalid;
		}

		public static ATileCoord FromHash(int hash)
		{
			return new ATileCoord((short)(hash >> 16), (short)(hash & 0xFFFF));
		}

		public bool IsValid()
		{
			return X >= 0 && Y >= 0;
		}

		public bool IsEqual(ATileCoord other)
		{
			return X == other.X && Y == other.Y;
		}

		public static bool IsEqual(ATileCoord a, ATileCoord b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		/// <summary>
		/// Hex distance in tiles. With wrapAround the map's horizontal wrap is taken into account
		/// (the shorter way round the world, when a map exists).
		/// </summary>
		public int TileDistance(ATileCoord other, bool wrapAround = false)
		{
			int dist = CubeDistance(this, other);
			if (wrapAround && AMapController.Instance != null)
			{
				int width = (int)AMapController.Instance.Width;
				if (width > 0)
				{
					dist = Math.Min(dist, CubeDistance(this, new ATileCoord(other.X + width, other.Y)));
					dist = Math.Min(dist, CubeDistance(this, new ATileCoord(other.X - width, other.Y)));
				}
			}
			return dist;
		}

		private static int CubeDistance(ATileCoord a, ATileCoord b)
		{
			ACubeTileCoord ca = new ACubeTileCoord(a);
			ACubeTileCoord cb = new ACubeTileCoord(b);
			return (Math.Abs(ca.X - cb.X) + Math.Abs(ca.Y - cb.Y) + Math.Abs(ca.Z - cb.Z)) / 2;
		}

		public bool Equals(ATileCoord other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is ATileCoord && Equals((ATileCoord)obj);
		}

		public override int GetHashCode()
		{
			return (X << 16) | (ushort)Y;
		}

		public static bool operator ==(ATileCoord a, ATileCoord b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(ATileCoord a, ATileCoord b)
		{
			return a.X != b.X || a.Y != b.Y;
		}

		public override string ToString()
		{
			return X + "," + Y;
		}
	}
}
