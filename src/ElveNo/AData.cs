namespace ElveNo
{
	/// <summary>
	/// Shared data-layout constants.
	/// </summary>
	public static class AData
	{
		/// <summary>
		/// Bits in the ulong fields that pack one flag per player (e.g. ALocationState.IsRevealedStorage).
		/// </summary>
		public const int cMaxBitfieldPackLength = 64;
	}
}
